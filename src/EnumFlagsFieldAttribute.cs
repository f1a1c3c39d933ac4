using UnityEngine;

// Shows a flags enum field as a mask in the inspector (the drawer is editor code).
public class EnumFlagsFieldAttribute : PropertyAttribute
{
}
