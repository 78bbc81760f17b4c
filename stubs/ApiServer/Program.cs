// Stand-in for the app's outside servers: entry point (dotnet run -- --urls http://127.0.0.1:5080).
ApiServer.ApiServerHost.Create(args).Run();
