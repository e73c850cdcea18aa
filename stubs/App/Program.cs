// The app here: the host's part (Host.Start) and no more, then which page the window shows.
using PrireTix.Here;

Host.Start();
Console.WriteLine($"Window shows: {Host.WindowPage?.GetType().Name}");
