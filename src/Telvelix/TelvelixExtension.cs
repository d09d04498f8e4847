/*
 * Gives text, input, image, audio and behaviour components method-call syntax by forwarding each
 * call, with its arguments unchanged, to the static method of the same name on TelvelixComponent.
 * No logic lives here, so how null or missing objects are handled is up to those static methods.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Telvelix.Extension
{
    /// <summary> Extension methods gọi các hàm static của TelvelixComponent </summary>
    public static class TelvelixExtension
    {
        public static void SetText(this Text t, string text) { TelvelixComponent.SetText(t, text); }

        public static string GetText(this InputField t, string def) { return TelvelixComponent.GetText(t, def); }

        public static void SetSprite(this Image img, Sprite sprite) { TelvelixComponent.SetSprite(img, sprite); }

        public static void SetAlpha(this Image img, float a) { TelvelixComponent.SetAlpha(img, a); }

        public static void SetVolume(this AudioSource audio, float volume) { TelvelixComponent.SetVolume(audio, volume); }

        /// <summary>
        /// As extensions, these bind only where no instance method fits the arguments, so this
        /// SetActive applies to a Behaviour, which has no SetActive of its own.
        /// </summary>
        public static void SetActive(this Behaviour behaviour, bool active) { TelvelixComponent.SetActive(behaviour, active); }

        public static GameObject GetChild(this GameObject go, string path, bool includeInactive) { return TelvelixComponent.GetChild(go, path, includeInactive); }

        /// <summary>
        /// The path-and-flag form of GetComponent has no matching GameObject instance overload, so
        /// calls with these two arguments reach the extension.
        /// </summary>
        public static T GetComponent<T>(this GameObject go, string path, bool includeInactive) { return TelvelixComponent.GetComponent<T>(go, path, includeInactive); }
    }
}
