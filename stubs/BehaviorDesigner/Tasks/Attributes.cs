// Stand-in for Behavior Designer's task attributes (editor markers: category, description, icon, tooltip, required variable, slider).
using System;

namespace BehaviorDesigner.Runtime.Tasks
{
    /// <summary>
    /// Marker attributes for task classes (category, description, icon) and for fields (tooltip,
    /// required shared variable, float slider range); those that take arguments keep them in public
    /// readonly fields.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public class TaskCategoryAttribute : Attribute
    {
        public readonly string mCategory;

        public TaskCategoryAttribute(string category) => mCategory = category;

        public string Category => mCategory;
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public class TaskDescriptionAttribute : Attribute
    {
        public readonly string mDescription;

        public TaskDescriptionAttribute(string description) => mDescription = description;

        public string Description => mDescription;
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public class TaskIconAttribute : Attribute
    {
        public readonly string mIconPath;

        public TaskIconAttribute(string iconPath) => mIconPath = iconPath;

        public string IconPath => mIconPath;
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
    public class TooltipAttribute : Attribute
    {
        public readonly string mTooltip;

        public TooltipAttribute(string tooltip) => mTooltip = tooltip;

        public string Tooltip => mTooltip;
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public class SharedRequiredAttribute : Attribute
    {
    }
}

namespace BehaviorDesigner.Runtime.ObjectDrawers
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public class FloatSliderAttribute : Attribute
    {
        public readonly float min;
        public readonly float max;

        public FloatSliderAttribute(float min, float max)
        {
            this.min = min;
            this.max = max;
        }
    }
}
