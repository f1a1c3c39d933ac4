/*
 * A prop that adds a light reference, assignable in the Inspector.
 */
using UnityEngine;

public class SaveGameProp : Prop
{
    public Light LightEffect;
}
