// Shared by the two service stand-ins: an HttpListener on localhost that hands on each request.
using System;
using System.Net;
using System.Threading.Tasks;

namespace Servers
{
  public abstract class LoopbackServer : IDisposable
  {
    readonly HttpListener listener = new HttpListener();

    protected LoopbackServer(int port)
    {
      listener.Prefixes.Add($"http://localhost:{port}/");
      listener.Start();
      Task.Run(Accept);
    }

    public void Dispose() => listener.Close();

    protected abstract Task Handle(HttpListenerContext context);

    async Task Accept()
    {
      while (true)
      {
        HttpListenerContext context;
        try
        {
          context = await listener.GetContextAsync();
        }
        catch (Exception ex) when (ex is HttpListenerException || ex is ObjectDisposedException)
        {
          return;
        }
        _ = Handle(context);
      }
    }
  }
}
