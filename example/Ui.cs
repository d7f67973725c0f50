// Helpers for the level builders and prefabs: plain objects with their components (a level wakes once it is built).
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Geoglyph.Host
{
    static class Ui
    {
        /// <summary>True while prefabs are built: new objects are assets.</summary>
        public static bool Assets;

        /// <summary>A root object of the level being built.</summary>
        public static GameObject Root(string name, string tag = null, bool active = true)
        {
            var go = new GameObject(name);
            if (tag != null)
                go.tag = tag;
            go.SetActive(active);
            return go;
        }

        /// <summary>A new object under parent (none: a root or a prefab) with the given components.</summary>
        public static GameObject Obj(GameObject parent, string name, params Type[] components)
        {
            var go = Assets ? Engine.NewPrefab(name, components) : new GameObject(name, components);
            if (parent != null)
                go.transform.SetParent(parent.transform, false);
            return go;
        }

        /// <summary>A component, wired before it wakes (at the end of the level build; prefabs never wake).</summary>
        public static T Add<T>(GameObject go, Action<T> wire = null) where T : Component
        {
            T c = go.AddComponent<T>();
            if (wire != null)
                wire(c);
            return c;
        }

        public static GameObject Panel(GameObject parent, string name, bool active = true)
        {
            var go = Obj(parent, name);
            go.SetActive(active);
            return go;
        }

        public static Text Text(GameObject parent, string name, string text = "")
        {
            var t = Obj(parent, name, typeof(Text)).GetComponent<Text>();
            t.text = text;
            return t;
        }

        public static Image Image(GameObject parent, string name)
        {
            return Obj(parent, name, typeof(Image)).GetComponent<Image>();
        }

        public static Button Button(GameObject parent, string name, UnityAction onClick = null)
        {
            var b = Obj(parent, name, typeof(Button)).GetComponent<Button>();
            if (onClick != null)
                b.onClick.AddListener(onClick);
            return b;
        }

        /// <summary>A button with script T on it (wired), its click bound to the script's handler.</summary>
        public static T Button<T>(GameObject parent, string name, Func<T, UnityAction> click, Action<T> wire = null) where T : Component
        {
            var b = Button(parent, name);
            T c = Add(b.gameObject, wire);
            b.onClick.AddListener(click(c));
            return c;
        }

        public static InputField Input(GameObject parent, string name, string text = "")
        {
            var f = Obj(parent, name, typeof(InputField)).GetComponent<InputField>();
            f.text = text;
            return f;
        }

        public static Toggle Toggle(GameObject parent, string name, bool on)
        {
            var t = Obj(parent, name, typeof(Toggle)).GetComponent<Toggle>();
            t.isOn = on;
            return t;
        }

        /// <summary>Makes the toggles a toggle group: turning one on turns the others off.</summary>
        public static Toggle[] Group(params Toggle[] toggles)
        {
            foreach (var toggle in toggles)
            {
                var self = toggle;
                self.onValueChanged.AddListener(on =>
                {
                    if (on)
                        foreach (var other in toggles)
                            if (other != self)
                                other.isOn = false;
                });
            }
            return toggles;
        }

        /// <summary>A UI object with a RectTransform of that size.</summary>
        public static GameObject Rect(GameObject parent, string name, float width, float height, params Type[] components)
        {
            var all = new List<Type> { typeof(RectTransform) };
            all.AddRange(components);
            var go = Obj(parent, name, all.ToArray());
            go.GetComponent<RectTransform>().rect = new Rect(-width / 2, -height / 2, width, height);
            return go;
        }

        /// <summary>A screen switch: shows one object and hides the other.</summary>
        public static UnityAction Switch(GameObject show, GameObject hide)
        {
            return () =>
            {
                hide.SetActive(false);
                show.SetActive(true);
            };
        }
    }
}
