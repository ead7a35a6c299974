// Stand-in for the installed program that ControlServiceUI starts and stops: it writes its
// arguments to the console, then waits until it is killed.
Console.WriteLine(string.Join(" ", args));
Thread.Sleep(Timeout.Infinite);
