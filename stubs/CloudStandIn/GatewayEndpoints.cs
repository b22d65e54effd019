// CloudStandIn gateway part: the gateway WebSocket (gateway channel and blob channel, ObneFen.Communication
// frames, bearer token from the sign-in part) and a small loopback HTTP API to push node tasks to a connected
// client and read what clients reported. Not the real gateway.
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using ObneFen.Cloud.Data.Processing;
using ObneFen.Engine.Data.Serialization;

namespace CloudStandIn;

public static class GatewayEndpoints
{
    public static void Map(WebApplication app, StandInOptions options)
    {
        // Pools, activities and returned variables are interface-typed members.
        SerializationCore.EnsureRegistered();

        var state = new GatewayState();
        var blobs = new GatewayBlobStore(options.BlobsFolder);
        var catalog = new GatewayCatalog(options.ControllersFolder, blobs);

        // The gateway URL may be the server's base URL or its /gateway path.
        RequestDelegate gateway = async context =>
        {
            if (!context.WebSockets.IsWebSocketRequest)
            {
                context.Response.StatusCode = StatusCodes.Status400BadRequest;
                return;
            }

            var header = context.Request.Headers.Authorization.ToString();
            var token = header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? header[7..].Trim() : null;

            if (!SignInEndpoints.IsValidAccessToken(token))
            {
                context.Response.StatusCode = StatusCodes.Status401Unauthorized;
                return;
            }

            using var socket = await context.WebSockets.AcceptWebSocketAsync();
            var session = new GatewaySession(socket, state, catalog, blobs, $"{context.Request.Scheme}://{context.Request.Host}{context.Request.Path}");
            await session.RunAsync(context.RequestAborted);
        };
        app.Map("/gateway", gateway);
        app.Map("/", gateway);

        app.MapGet("/standin/clients", () => Results.Json(state.Clients, GatewayJson.Options));
        app.MapGet("/standin/controllers", () => Results.Json(catalog.List(), GatewayJson.Options));

        app.MapPost("/standin/clients/{clientId:guid}/drop", (Guid clientId) =>
        {
            if (state.FindById(clientId)?.Session is not { } session)
            {
                return Results.NotFound();
            }

            session.Abort();
            return Results.Ok();
        });

        app.MapPost("/standin/tasks", async (GatewayTaskRequest request) =>
        {
            if (Target(state, request.ClientId) is not { } client)
            {
                return Results.Conflict("No connected client");
            }

            var delivery = Deliver(catalog, state, client, request, request.JobId ?? Guid.NewGuid(), Guid.NewGuid());
            await client.Session!.Gateway.PushTaskAsync(delivery);
            return Results.Json(new { delivery.TaskId, delivery.JobId, delivery.BatchId }, GatewayJson.Options);
        });

        app.MapPost("/standin/batches", async (GatewayBatchRequest request) =>
        {
            if (Target(state, request.ClientId) is not { } client)
            {
                return Results.Conflict("No connected client");
            }

            var jobId = request.JobId ?? Guid.NewGuid();
            var batchId = Guid.NewGuid();
            var tasks = request.Tasks.Select(t => Deliver(catalog, state, client, t, jobId, batchId)).ToArray();
            state.AddBatch(new GatewayBatch { BatchId = batchId, JobId = jobId, ClientId = client.ClientId, TaskIds = tasks.Select(t => t.TaskId).ToArray() });

            await client.Session!.Gateway.PushBatchAsync(new NodeTaskBatchDelivery
            {
                BatchId = batchId,
                JobId = jobId,
                CanRunInParallelOnClient = request.CanRunInParallelOnClient,
                Tasks = tasks,
            });
            return Results.Json(new { BatchId = batchId, JobId = jobId, TaskIds = tasks.Select(t => t.TaskId) }, GatewayJson.Options);
        });

        app.MapPost("/standin/cancel", async (GatewayCancelRequest request) =>
        {
            if (state.FindTask(request.TaskId) is not { } task || state.FindById(task.ClientId)?.Session is not { IsOpen: true } session)
            {
                return Results.NotFound();
            }

            task.Cancelled = true;
            await session.Gateway.PushCancelAsync(task.JobId);
            return Results.Ok();
        });

        app.MapGet("/standin/tasks", () => Results.Json(state.Tasks, GatewayJson.Options));

        app.MapGet("/standin/tasks/{taskId:guid}", async (Guid taskId, double? waitSeconds) =>
        {
            if (state.FindTask(taskId) is not { } task)
            {
                return Results.NotFound();
            }

            await Wait(task.Done.Task, waitSeconds);
            return Results.Json(task, GatewayJson.Options);
        });

        app.MapGet("/standin/batches/{batchId:guid}", async (Guid batchId, double? waitSeconds) =>
        {
            if (state.FindBatch(batchId) is not { } batch)
            {
                return Results.NotFound();
            }

            await Wait(batch.Done.Task, waitSeconds);
            return Results.Json(batch, GatewayJson.Options);
        });
    }

    /// <summary>The client named, or the first connected one.</summary>
    private static GatewayClient? Target(GatewayState state, Guid? clientId)
    {
        var client = clientId is { } id ? state.FindById(id) : state.Clients.FirstOrDefault(c => c.Connected);
        return client is { Connected: true } ? client : null;
    }

    /// <summary>Builds a delivery from the request and records it as given to the client.</summary>
    private static NodeTaskDelivery Deliver(GatewayCatalog catalog, GatewayState state, GatewayClient client, GatewayTaskRequest request, Guid jobId, Guid batchId)
    {
        var delivery = new NodeTaskDelivery
        {
            TaskId = Guid.NewGuid(),
            JobId = jobId,
            BatchId = batchId,
            Activity = catalog.CreateActivity(request.Activity.Type, request.Activity.Properties),
            Pool = GatewayCatalog.CreatePool((request.Pool ?? []).Select(v => catalog.CreateVariable(v.Type, v.Name, v.Value))),
            ReturnVariables = request.ReturnVariables ?? [],
        };

        state.AddTask(new GatewayTask
        {
            TaskId = delivery.TaskId,
            JobId = jobId,
            BatchId = batchId,
            ClientId = client.ClientId,
            ActivityType = delivery.Activity.GetType().FullName ?? request.Activity.Type,
            PushedAtUtc = DateTime.UtcNow,
        });
        return delivery;
    }

    private static async Task Wait(Task done, double? waitSeconds)
    {
        if (waitSeconds is > 0)
        {
            await Task.WhenAny(done, Task.Delay(TimeSpan.FromSeconds(waitSeconds.Value)));
        }
    }
}

/// <summary>A node task to push: the activity type and its property values, the pool's variables, the names to return.</summary>
public sealed record GatewayTaskRequest(
    Guid? ClientId,
    Guid? JobId,
    GatewayActivityRequest Activity,
    GatewayVariableRequest[]? Pool,
    string[]? ReturnVariables);

public sealed record GatewayActivityRequest(string Type, Dictionary<string, JsonElement>? Properties);

public sealed record GatewayVariableRequest(string Type, string Name, JsonElement Value);

/// <summary>A batch of node tasks to push in one message.</summary>
public sealed record GatewayBatchRequest(Guid? ClientId, Guid? JobId, bool CanRunInParallelOnClient, GatewayTaskRequest[] Tasks);

public sealed record GatewayCancelRequest(Guid TaskId);
