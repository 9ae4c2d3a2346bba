// Stand-in for Unity's UI Toolkit UXML factories and traits (UnityEngine.UIElements): UxmlFactory<T,TTraits>, UxmlTraits, IUxmlAttributes, CreationContext.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.UIElements
{
    public interface IUxmlAttributes
    {
        bool TryGetAttributeValue(string attributeName, out string value);
    }

    public struct CreationContext
    {
        public static readonly CreationContext Default = new CreationContext();
        public VisualElement target { get; internal set; }
        public VisualTreeAsset visualTreeAsset { get; internal set; }
    }

    public struct UxmlChildElementDescription
    {
        public UxmlChildElementDescription(Type t) { elementName = t.Name; elementNamespace = t.Namespace; }
        public string elementName { get; }
        public string elementNamespace { get; }
    }

    public abstract class UxmlTraits
    {
        public bool canHaveAnyAttribute { get; protected set; } = true;
        public virtual IEnumerable<UxmlAttributeDescription> uxmlAttributesDescription => Enumerable.Empty<UxmlAttributeDescription>();
        public virtual IEnumerable<UxmlChildElementDescription> uxmlChildElementsDescription => Enumerable.Empty<UxmlChildElementDescription>();
        public virtual void Init(VisualElement ve, IUxmlAttributes bag, CreationContext cc) { }
    }

    public interface IUxmlFactory
    {
        string uxmlName { get; }
        string uxmlQualifiedName { get; }
        Type uxmlType { get; }
        VisualElement Create(IUxmlAttributes bag, CreationContext cc);
    }

    public class UxmlFactory<TCreatedType, TTraits> : IUxmlFactory
        where TCreatedType : VisualElement, new() where TTraits : UxmlTraits, new()
    {
        protected TTraits m_Traits = new TTraits();
        public virtual string uxmlName => typeof(TCreatedType).Name;
        public virtual string uxmlQualifiedName => typeof(TCreatedType).FullName;
        public Type uxmlType => typeof(TCreatedType);

        public virtual VisualElement Create(IUxmlAttributes bag, CreationContext cc)
        {
            var ve = new TCreatedType();
            m_Traits.Init(ve, bag, cc);
            return ve;
        }
    }

    public class UxmlFactory<TCreatedType> : UxmlFactory<TCreatedType, VisualElement.UxmlTraits> where TCreatedType : VisualElement, new() { }

    public partial class VisualElement
    {
        public class UxmlFactory : UxmlFactory<VisualElement, UxmlTraits> { }

        // The attributes that every element takes: name, class, style, tooltip, picking-mode, focusable.
        public class UxmlTraits : UnityEngine.UIElements.UxmlTraits
        {
            public override void Init(VisualElement ve, IUxmlAttributes bag, CreationContext cc)
            {
                if (bag.TryGetAttributeValue("name", out var n)) ve.name = n;
                // In Unity the tree asset applies the class list and inline style, not these base
                // traits; here Init also reads class and style from the bag.
                if (bag.TryGetAttributeValue("class", out var cls))
                    foreach (var c in cls.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)) ve.AddToClassList(c);
                if (bag.TryGetAttributeValue("style", out var st)) InlineStyleParser.Apply(ve.style, st);
                if (bag.TryGetAttributeValue("tooltip", out var tip)) ve.tooltip = tip;
                if (bag.TryGetAttributeValue("view-data-key", out var key)) ve.viewDataKey = key;
                if (bag.TryGetAttributeValue("picking-mode", out var pm) && Enum.TryParse(pm, true, out PickingMode mode)) ve.pickingMode = mode;
                if (bag.TryGetAttributeValue("focusable", out var f) && bool.TryParse(f, out var fb)) ve.focusable = fb;
                if (bag.TryGetAttributeValue("tabindex", out var ti) && int.TryParse(ti, out var tab)) ve.tabIndex = tab;
            }
        }
    }
}
