/*
 * Lets overlapping areas drive the cutter's ground attributes and ground type. In Update, each
 * instance checks the cutter's transform against its own area and, when inside, writes its values
 * to the cutter; LateUpdate restores the defaults when no area matched this frame.
 */
using UnityEngine;

public class GroundAttributes : AreaChecker 
{
	[EnumFlagsField]
	public  OutcastBridge.GroundAtributes AttributesToSet;
	[EnumFlagsField]
	public  OutcastBridge.GroundAtributes AttributesToClear;
	
	public  OutcastBridge.GroundTypes	  GroundType;
	
	/// <summary>
	/// Static, so shared by every instance; when areas overlap, the last one to update this frame
	/// writes its values.
	/// </summary>
	private static bool InAtLeastOneArea = false;
	private static bool UpdatesDone = false;
	
	protected override void Update()
	{
		if (Actor.Cutter)
		{
			TransformToCheck = Actor.Cutter.transform;
			base.Update();
	
			if (InArea)
			{
				InAtLeastOneArea = true;
				Actor.Cutter.AreaGroundAttributeToSet = AttributesToSet;
				Actor.Cutter.AreaGroundAttributeToClear = AttributesToClear;
				Actor.Cutter.AreaGroundType = GroundType;
			}
			
			UpdatesDone = true;
		}
	}
	
	private void LateUpdate()
	{
		if (Actor.Cutter)
		{
			if (UpdatesDone && !InAtLeastOneArea)
			{
				Actor.Cutter.AreaGroundAttributeToSet = 0;
				Actor.Cutter.AreaGroundAttributeToClear = 0;
				Actor.Cutter.AreaGroundType = OutcastBridge.GroundTypes.Default;
			}
			
			// Clearing both flags here means only the first LateUpdate each frame acts; the rest
			// see UpdatesDone false and skip.
			UpdatesDone = false;
			InAtLeastOneArea = false;
		}
	}
}
