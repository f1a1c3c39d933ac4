// The host's scene-building helpers: objects with their components, and blank art where the assets are missing.
using System;
using UnityEngine;

namespace OutcastHost
{
    static class Build
    {
        // A new object under parent (a root when parent is null) with components of the given types, added in order.
        public static GameObject Node(string name, Transform parent, params Type[] components)
        {
            GameObject go = new GameObject(name);
            if (parent != null)
            {
                go.transform.SetParent(parent, false);
            }
            foreach (Type type in components)
            {
                go.AddComponent(type);
            }
            return go;
        }

        // A UI object: the same with a RectTransform.
        public static GameObject Ui(string name, Transform parent, params Type[] components)
        {
            GameObject go = Node(name, parent);
            go.AddComponent<RectTransform>();
            foreach (Type type in components)
            {
                go.AddComponent(type);
            }
            return go;
        }

        public static T Add<T>(string name, Transform parent) where T : Component
        {
            return Node(name, parent).AddComponent<T>();
        }

        public static T AddUi<T>(string name, Transform parent) where T : Component
        {
            return Ui(name, parent).AddComponent<T>();
        }

        // An actor's script on a template that has its Animator, Rigidbody and AudioSource: disabled until the plugin initialises a copy.
        public static Actor AddActor(GameObject go)
        {
            Actor actor = go.AddComponent<Actor>();
            actor.enabled = false;
            actor.UseMecanim = true;
            actor.LinkedAnimator = go.GetComponent<Animator>();
            actor.LinkedRigidbody = go.GetComponent<Rigidbody>();
            actor.LinkedAudioSource = go.GetComponent<AudioSource>();
            actor.Equipment = new GameObject[0];
            return actor;
        }

        public static GameObject Hidden(GameObject go)
        {
            go.SetActive(false);
            return go;
        }

        public static Sprite BlankSprite(string name)
        {
            Sprite sprite = UnityEngine.Sprite.Create(new Texture2D(64, 64), new Rect(0f, 0f, 64f, 64f), new Vector2(0.5f, 0.5f), 100f);
            sprite.name = name;
            return sprite;
        }

        public static Sprite[] BlankSprites(string name, int count)
        {
            Sprite[] sprites = new Sprite[count];
            for (int i = 0; i < count; i++)
            {
                sprites[i] = BlankSprite(name + i);
            }
            return sprites;
        }

        public static Material BlankMaterial(string name)
        {
            return new Material(Shader.Find("Standard")) { name = name };
        }
    }
}
