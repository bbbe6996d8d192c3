// Starts the stand-ins for the two services that the plug-ins call: the planning service (default
// port 5000) and the geometry-pool server (default port 8080), both on loopback.
// Usage: dotnet run --project stubs/Servers [planningPort] [poolPort]
using System;
using System.Threading;
using Servers;

int planningPort = args.Length > 0 ? int.Parse(args[0]) : 5000;
int poolPort = args.Length > 1 ? int.Parse(args[1]) : 8080;
using var planning = new PlanningService(planningPort);
using var pool = new PoolServer(poolPort);
Console.WriteLine($"Planning service on http://localhost:{planningPort}, geometry pool on ws://localhost:{poolPort}/");
Thread.Sleep(Timeout.Infinite);
