// Stand-in for PlayMaker's action attributes and their enums (editor metadata only; no runtime effect).
using System;

namespace HutongGames.PlayMaker
{
    /// <summary>
    /// Only these nine categories exist here, while PlayMaker's ActionCategory lists many more.
    /// </summary>
    public enum ActionCategory
    {
        Array,
        Audio,
        Effects,
        Logic,
        Math,
        Physics2D,
        RenderSettings,
        Script,
        StateMachine
    }

    /// <summary>
    /// Only three hints exist here, while PlayMaker's UIHint has many more.
    /// </summary>
    public enum UIHint
    {
        Variable,
        TextArea,
        Color
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActionCategoryAttribute : Attribute
    {
        public ActionCategoryAttribute(ActionCategory category)
        {
            Category = category;
        }

        public ActionCategory Category { get; }
    }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string text)
        {
            Text = text;
        }

        public string Text { get; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RequiredFieldAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class UIHintAttribute : Attribute
    {
        public UIHintAttribute(UIHint hint)
        {
            Hint = hint;
        }

        public UIHint Hint { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class ActionTargetAttribute : Attribute
    {
        public ActionTargetAttribute(Type objectType, string fieldName = "", bool allowPrefabs = false)
        {
            ObjectType = objectType;
            FieldName = fieldName;
            AllowPrefabs = allowPrefabs;
        }

        public Type ObjectType { get; }
        public string FieldName { get; }
        public bool AllowPrefabs { get; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class CheckForComponentAttribute : Attribute
    {
        public CheckForComponentAttribute(Type type)
        {
            Type = type;
        }

        public Type Type { get; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class MatchElementTypeAttribute : Attribute
    {
        public MatchElementTypeAttribute(string fieldName)
        {
            FieldName = fieldName;
        }

        public string FieldName { get; }
    }
}
