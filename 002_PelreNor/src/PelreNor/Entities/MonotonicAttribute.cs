/*
 * An empty marker attribute that can be placed only on properties.
 */
namespace PelreNor.Entities;

[AttributeUsage(AttributeTargets.Property)]
public sealed class MonotonicAttribute : Attribute
{
}
