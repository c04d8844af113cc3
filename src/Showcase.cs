using BepInEx;
using System;
using System.IO;
using System.Linq;
using UnityEngine;

namespace IngredientTracker
{
    /// <summary>
    /// Loaded when Unity is launched with --it-showcase: writes the tracker's own art as png files.
    /// </summary>
    public class Showcase : MonoBehaviour
    {
        public static void StartIfRequested(GameObject host)
        {
            if (Environment.GetCommandLineArgs().Contains("--it-showcase"))
                host.AddComponent<Showcase>();
        }

        private void Start()
        {
            string dir = Path.Combine(Paths.BepInExRootPath, "IngredientTrackerShowcase");
            Directory.CreateDirectory(dir);
            TestHarness.SaveIcon(Sprites.BoxEmpty, dir, "box_empty");
            TestHarness.SaveIcon(Sprites.BoxTicked, dir, "box_ticked");
            TestHarness.SaveIcon(Sprites.BadgeFrame, dir, "badge_frame");
        }
    }
}
