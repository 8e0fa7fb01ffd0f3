// The start: plays the engine's part and no more. It makes the boot object as the boot scene holds
// it (GlobalGameController, with offlineMode as its inspector sets it) and steps the engine stand-in's
// frame loop until the boot has reached the map. The game's own log tells what happened.
// Usage: dotnet run --project example [-- --offline]
using System;
using UnityEngine;

static class Program
{
    const int MaxFrames = 60 * 60;

    static int Main(string[] args)
    {
        GameObject boot = new GameObject("GlobalGameController");
        GlobalGameController controller = boot.AddComponent<GlobalGameController>();
        controller.offlineMode = Array.IndexOf(args, "--offline") >= 0;

        int frames = 0;
        while (frames < MaxFrames && !(GlobalGameController.initialized && GlobalGameController.currentScene == "MapCore"))
        {
            EngineHost.Step();
            frames++;
        }
        // one more second on the map, for what its first frames do
        EngineHost.Step(60);

        bool reached = GlobalGameController.currentScene == "MapCore";
        Console.WriteLine(reached
            ? string.Format("Boot over after {0} frames: the map is loaded.", frames)
            : string.Format("Boot not over after {0} frames.", frames));
        return reached ? 0 : 1;
    }
}
