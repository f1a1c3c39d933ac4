// A blank world scene, one per world the bridge loads: the world's own settings and its sun, no terrain or inhabitants.
using UnityEngine;
using static OutcastHost.Build;

namespace OutcastHost
{
    public static class WorldScene
    {
        public const int HeroId = 1;
        public static readonly Vector3 HeroStart = new Vector3(10f, 0f, 10f);

        public static void Create(string name)
        {
            GameObject world = Node(name, null, typeof(WorldSpecifics), typeof(FogAndLightSetup));
            Transform sun = Node("Sun", world.transform, typeof(Light)).transform;
            sun.rotation = Quaternion.Euler(50f, -30f, 0f);
            world.GetComponent<FogAndLightSetup>().MainLight = sun;

            // What the plugin's level data would start with: the hero near the world's origin (Actor.Update disables an actor
            // that stands exactly on it, as one not placed yet).
            OutcastPlugin.Push(new OutcastBridge.cmdObjectCreate { id = HeroId, templateName = GameManagerScene.HeroTemplate,
                name = "Cutter", type = OutcastBridge.ActorTypes.Hero, position = HeroStart, rotation = Quaternion.identity });
            world.AddComponent<LevelStart>();
            world.AddComponent<PluginPauseMenu>();
        }
    }
}
