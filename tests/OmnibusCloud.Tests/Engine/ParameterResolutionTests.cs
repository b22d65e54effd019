using System.Collections;
using ObneFen.Engine.Data.Constants;
using ObneFen.Engine.Data.Utils;
using ObneFen.Engine.Data.Variables;
using ObneFen.Engine.Interfaces;
using Xunit;

namespace OmnibusCloud.Tests.Engine;

public class ParameterResolutionTests
{
    private sealed class Ref(string reference) : IWitReference
    {
        public string Reference => reference;
        public object Clone() => this;
    }

    private sealed class Array(params IWitParameter[] items) : IWitArray
    {
        public IWitParameter this[int index] => items[index];
        public int Count => items.Length;
        public IEnumerator<IWitParameter> GetEnumerator() => ((IEnumerable<IWitParameter>)items).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        public object Clone() => this;
    }

    private static readonly WitVariableCollection Pool = new();

    static ParameterResolutionTests()
    {
        Pool.Add(new WitVariableObject("x", 4));
    }

    [Fact]
    public void NumericConstant_ResolvesAsIntBeforeDouble()
    {
        Assert.True(Pool.TryGetObject(new WitConstantNumeric("3"), out var whole));
        Assert.True(Pool.TryGetObject(new WitConstantNumeric("1.5"), out var real));

        Assert.IsType<int>(whole);
        Assert.Equal(1.5, real);
    }

    [Fact]
    public void Constant_ThatDoesNotConvert_IsNotResolved()
    {
        Assert.False(Pool.TryGetValue(new WitConstantString("abc"), out int _));
        Assert.True(Pool.TryGetValue(new WitConstantNull(), out string? text));
        Assert.Null(text);
    }

    [Fact]
    public void Reference_ResolvesAgainstThePool()
    {
        Assert.True(Pool.TryGetObject(new Ref("x"), out var value));
        Assert.False(Pool.TryGetObject(new Ref("y"), out _));

        Assert.Equal(4, value);
    }

    [Fact]
    public void Array_ResolvesOnlyIfEveryElementResolves()
    {
        Assert.True(Pool.TryGetObject(new Array(new Ref("x"), new WitConstantBoolean("true"), new WitConstantNull()), out var value));
        Assert.False(Pool.TryGetObject(new Array(new Ref("x"), new Ref("y")), out _));

        Assert.Equal([4, true, null], (IEnumerable<object?>)value!);
    }
}
