// Stand-in for the shard's launcher server: starts the minimal API of LauncherServerApp.
await LauncherServer.LauncherServerApp.Build(args).RunAsync();
