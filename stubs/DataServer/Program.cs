// Stand-in for FENVORIO's data server: see DataServerApp.cs.
DataServer.DataServerApp.Create(args).Run();
