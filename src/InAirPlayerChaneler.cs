/*
 * Links the hero's Actor.Cutter to this trigger while a collider carrying a Hero-type Actor is
 * inside it, and unlinks it on exit or when this object is destroyed.
 */
using UnityEngine;

public class InAirPlayerChaneler : MonoBehaviour 
{
	private void OnTriggerEnter(Collider collider)
	{
		Actor actor = collider.GetComponent<Actor>();
		
		if (actor != null
			&& actor.Type == OutcastBridge.ActorTypes.Hero)
		{
			Actor.Cutter.LinkedInAirPlayerChaneler = this;
		}
	}
	
	private void OnTriggerExit(Collider collider)
	{
		Actor actor = collider.GetComponent<Actor>();
		
		if (actor != null
			&& actor.Type == OutcastBridge.ActorTypes.Hero)
		{
			Actor.Cutter.LinkedInAirPlayerChaneler = null;
		}
	}
	
	private void OnDestroy()
	{
		// The link is cleared only if it still points here, so a link set by another trigger that
		// was entered later is left alone.
		if (Actor.Cutter != null && Actor.Cutter.LinkedInAirPlayerChaneler == this)
		{
			Actor.Cutter.LinkedInAirPlayerChaneler = null;
		}
	}
}
