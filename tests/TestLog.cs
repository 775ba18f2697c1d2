using System;
using System.IO;

// Keeps what the game and the server print while a test runs.
public sealed class TestLog : IDisposable
{
    readonly TextWriter old = Console.Out;
    readonly StringWriter writer = new StringWriter();

    public TestLog()
    {
        Console.SetOut(writer);
    }

    public string Text
    {
        get { return writer.ToString(); }
    }

    public void Dispose()
    {
        Console.SetOut(old);
    }
}
