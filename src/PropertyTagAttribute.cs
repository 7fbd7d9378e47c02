/*
 * Repeatable, inherited class attribute whose tag value is simply its HumanReadableText.
 */
using System;

[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
internal sealed class PropertyTagAttribute : TagAttributeBase {
    public string GetTagValue() {
        return HumanReadableText;
    }
}
