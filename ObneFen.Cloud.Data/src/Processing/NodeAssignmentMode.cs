/*
 * Selects between the Balanced and Queued node assignment modes; Balanced is the default value.
 */
namespace ObneFen.Cloud.Data.Processing
{
    public enum NodeAssignmentMode
    {
        Balanced,
        Queued
    }
}
