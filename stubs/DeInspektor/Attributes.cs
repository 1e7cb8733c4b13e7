// Stand-in for DeInspektor's inspector attributes (editor-only metadata, no run-time behaviour).
using System;

namespace DG.DeInspektor.Attributes
{
    public enum Condition { ValueNull, ValueNotNull, ValueFalse, ValueTrue }

    /// <summary>
    /// Drops its text, which DeInspektor's attribute keeps for its inspector to draw.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class DeCommentAttribute : Attribute { public DeCommentAttribute(string text) { } }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class DeBeginDisabledAttribute : Attribute { public DeBeginDisabledAttribute(string propertyToCompare, Condition condition) { } }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class DeEndDisabledAttribute : Attribute { }
}
