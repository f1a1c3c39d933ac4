/*
 * Switches the flare on and off together with the base activation.
 */
using UnityEngine;
public class Dynamite : Prop
{
    public GameObject Flare;
    public override void Activate(bool actif)
    {
        base.Activate(actif);
        Flare.SetActive(actif);
    }
}
