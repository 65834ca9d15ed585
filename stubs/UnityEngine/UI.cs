// Plain stand-in for the Unity engine's UI module (UnityEngine.UI): images and texts keep what the
// scripts set; nothing is drawn.
using UnityEngine;

namespace UnityEngine.UI
{
    public class Image : Behaviour
    {
        public Color color = Color.white;
        public Sprite overrideSprite;
    }

    public class Text : Behaviour
    {
        public string text = string.Empty;
    }
}
