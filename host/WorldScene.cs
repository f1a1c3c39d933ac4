// A blank world scene, one per world the bridge loads: the world's own settings and its sun, no terrain or inhabitants.
using UnityEngine;
using static OutcastHost.Build;

namespace OutcastHost
{
    public static class WorldScene
    {
        public const int HeroId = 1;
        public static readonly Vector3 StartPoint = new Vector3(20f, 0f, 20f);
        // The worlds' names in the game's console commands, in WorldId order from Shamazaar (ConsoleGUI's createSaveGames).
        public static readonly string[] ConsoleNames = { "temples", "marches", "montagne", "ville", "foret", "neige" };

        public static void Create(string name)
        {
            GameObject world = Node(name, null, typeof(WorldSpecifics), typeof(FogAndLightSetup));
            Transform sun = Node("Sun", world.transform, typeof(Light)).transform;
            sun.rotation = Quaternion.Euler(50f, -30f, 0f);
            world.GetComponent<FogAndLightSetup>().MainLight = sun;
            // Without the GameManager scene (the environment viewer), the world brings its own camera rig.
            if (!Cameraman.Instance)
            {
                GameManagerScene.CreateCameraman(world.transform).Camera.gameObject.AddComponent<FogAndLightSetup>().MainLight = sun;
            }

            // The ground, flat at altitude 0.
            BoxCollider ground = Add<BoxCollider>("Ground", world.transform);
            ground.gameObject.layer = LayerMask.NameToLayer("Static Environment - close clipping");
            ground.center = Vector3.down * 0.5f;
            ground.size = new Vector3(1000f, 1f, 1000f);

            // The world's cutscenes, blank (their tracks are art): one for each movie ProfileConfig names for this world.
            int index = (int)System.Enum.Parse<OutcastBridge.WorldId>(name) - 1;
            foreach (ProfileConfig.Movie movie in new ProfileConfig().movies)
            {
                if (index < ConsoleNames.Length && movie.worldName == ConsoleNames[index])
                {
                    foreach (string movieName in movie.movieNames)
                        Node(movieName, world.transform, typeof(Slate.Cutscene), typeof(LegacyCutScene));
                }
            }

            // What the plugin's level data would start with: the hero on the ground, off the axes (actors take a zero coordinate for "not placed yet").
            OutcastPlugin.Push(new OutcastBridge.cmdObjectCreate { id = HeroId, templateName = GameManagerScene.HeroTemplate,
                name = "Cutter", type = OutcastBridge.ActorTypes.Hero, position = StartPoint, rotation = Quaternion.identity });
            world.AddComponent<LevelStart>();
        }
    }
}
