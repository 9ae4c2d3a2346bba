// Stand-in for Unity's editor attributes MenuItem, InitializeOnLoad, InitializeOnLoadMethod and Callbacks.OnOpenAsset.
using System;

namespace UnityEditor
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class MenuItem : Attribute
    {
        public string menuItem;
        public bool validate;
        public int priority;

        public MenuItem(string itemName) : this(itemName, false) { }
        public MenuItem(string itemName, bool isValidateFunction) : this(itemName, isValidateFunction, 1000) { }
        public MenuItem(string itemName, bool isValidateFunction, int priority)
        {
            menuItem = itemName;
            validate = isValidateFunction;
            this.priority = priority;
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class InitializeOnLoadAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class InitializeOnLoadMethodAttribute : Attribute { }
}

namespace UnityEditor.Callbacks
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class OnOpenAssetAttribute : Attribute
    {
        public OnOpenAssetAttribute() { }
        /// <summary>
        /// The order is dropped in this stub; in Unity it sets the order in which OnOpenAsset
        /// handlers are called.
        /// </summary>
        public OnOpenAssetAttribute(int callbackOrder) { }
    }
}
