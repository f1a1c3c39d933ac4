/*
 * Fills an analysis panel each time it is enabled, using values cached on the HUD: a reputation
 * bar, three enemy resource bars, two progression percentages, and a list of localized event lines
 * built from army flag bits. In the two Ranzaar worlds all of these bars and progress texts are
 * hidden and only a failure message is shown. Nothing refreshes while the panel stays enabled; it
 * picks up new HUD values only on the next enable.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class Analytics : MonoBehaviour
{
	public Image ReputationBar;

	public Image EnemiesMoneyBar;

	public Image EnemiesFoodBar;

	public Image EnemiesIridiumBar;

	public Text Events;

	public Text MainProgression;

	public Text SubProgression;

	private void OnEnable()
	{
		if (OutcastBridge.Instance.worldId == OutcastBridge.WorldId.Ranzaar || OutcastBridge.Instance.worldId == OutcastBridge.WorldId.Ranzaar2)
		{
			// Active state persists between enables, so the other-world branch below switches each
			// of these widgets back on.
			ReputationBar.gameObject.SetActive(false);
			EnemiesMoneyBar.gameObject.SetActive(false);
			EnemiesFoodBar.gameObject.SetActive(false);
			EnemiesIridiumBar.gameObject.SetActive(false);
			MainProgression.gameObject.SetActive(false);
			SubProgression.gameObject.SetActive(false);
			Events.text = LocalizationManager.GetTermTranslation("AnalysisFailed");
			return;
		}
		ReputationBar.gameObject.SetActive(true);
		EnemiesMoneyBar.gameObject.SetActive(true);
		EnemiesFoodBar.gameObject.SetActive(true);
		EnemiesIridiumBar.gameObject.SetActive(true);
		MainProgression.gameObject.SetActive(true);
		SubProgression.gameObject.SetActive(true);
		// Reputation is mapped from -1..1 to 0..1, so -0.2 fills 0.4 of the bar; the army values
		// are used as fill amounts directly.
		ReputationBar.fillAmount = HUD.Instance.CutterReputation * 0.5f + 0.5f;
		EnemiesMoneyBar.fillAmount = HUD.Instance.ArmyMoney;
		EnemiesFoodBar.fillAmount = HUD.Instance.ArmyFood;
		EnemiesIridiumBar.fillAmount = HUD.Instance.ArmyIridium;
		MainProgression.text = LocalizationManager.GetTermTranslation("MainProgression") + " " + HUD.Instance.MainProgression + " %";
		SubProgression.text = LocalizationManager.GetTermTranslation("SubProgression") + " " + HUD.Instance.SubProgression + " %";
		// Cleared first because every event line below is appended with +=.
		Events.text = string.Empty;
		// Each set flag adds its line plus a blank line, in this fixed order. Low and high flags
		// are tested separately, so both lines appear if both bits are set.
		if ((HUD.Instance.ArmyFlags & OutcastBridge.cmdHUDStatusUpdate.ArmyFlags.LowMoney) != 0)
		{
			Events.text += LocalizationManager.GetTermTranslation("LowMoney") + "\n\n";
		}
		if ((HUD.Instance.ArmyFlags & OutcastBridge.cmdHUDStatusUpdate.ArmyFlags.HighMoney) != 0)
		{
			Events.text += LocalizationManager.GetTermTranslation("HighMoney") + "\n\n";
		}
		if ((HUD.Instance.ArmyFlags & OutcastBridge.cmdHUDStatusUpdate.ArmyFlags.LowFood) != 0)
		{
			Events.text += LocalizationManager.GetTermTranslation("LowFood") + "\n\n";
		}
		if ((HUD.Instance.ArmyFlags & OutcastBridge.cmdHUDStatusUpdate.ArmyFlags.HighFood) != 0)
		{
			Events.text += LocalizationManager.GetTermTranslation("HighFood") + "\n\n";
		}
		if ((HUD.Instance.ArmyFlags & OutcastBridge.cmdHUDStatusUpdate.ArmyFlags.LowIridium) != 0)
		{
			Events.text += LocalizationManager.GetTermTranslation("LowIridium") + "\n\n";
		}
		if ((HUD.Instance.ArmyFlags & OutcastBridge.cmdHUDStatusUpdate.ArmyFlags.HighIridium) != 0)
		{
			Events.text += LocalizationManager.GetTermTranslation("HighIridium") + "\n\n";
		}
		if ((HUD.Instance.ArmyFlags & OutcastBridge.cmdHUDStatusUpdate.ArmyFlags.LowFoodInMarches) != 0)
		{
			Events.text += LocalizationManager.GetTermTranslation("LowFoodInMarches") + "\n\n";
		}
		if ((HUD.Instance.ArmyFlags & OutcastBridge.cmdHUDStatusUpdate.ArmyFlags.HighFoodInMarches) != 0)
		{
			Events.text += LocalizationManager.GetTermTranslation("HighFoodInMarches") + "\n\n";
		}
		if ((HUD.Instance.ArmyFlags & OutcastBridge.cmdHUDStatusUpdate.ArmyFlags.LowFoodInTemples) != 0)
		{
			Events.text += LocalizationManager.GetTermTranslation("LowFoodInTemples") + "\n\n";
		}
		if ((HUD.Instance.ArmyFlags & OutcastBridge.cmdHUDStatusUpdate.ArmyFlags.HighFoodInTemples) != 0)
		{
			Events.text += LocalizationManager.GetTermTranslation("HighFoodInTemples") + "\n\n";
		}
		// Each of the four convoy flags adds a line whether it is running or stopped, so in this
		// branch Events always ends up with text.
		if ((HUD.Instance.ArmyFlags & OutcastBridge.cmdHUDStatusUpdate.ArmyFlags.FoodConvoyInTemplesRunning) != 0)
		{
			Events.text += LocalizationManager.GetTermTranslation("FoodConvoyInTemplesRunning") + "\n\n";
		}
		else
		{
			Events.text += LocalizationManager.GetTermTranslation("FoodConvoyInTemplesStoped") + "\n\n";
		}
		if ((HUD.Instance.ArmyFlags & OutcastBridge.cmdHUDStatusUpdate.ArmyFlags.FoodConvoyInMarchesRunning) != 0)
		{
			Events.text += LocalizationManager.GetTermTranslation("FoodConvoyInMarchesRunning") + "\n\n";
		}
		else
		{
			Events.text += LocalizationManager.GetTermTranslation("FoodConvoyInMarchesStoped") + "\n\n";
		}
		if ((HUD.Instance.ArmyFlags & OutcastBridge.cmdHUDStatusUpdate.ArmyFlags.MoneyConvoyRunning) != 0)
		{
			Events.text += LocalizationManager.GetTermTranslation("MoneyConvoyRunning") + "\n\n";
		}
		else
		{
			Events.text += LocalizationManager.GetTermTranslation("MoneyConvoyStoped") + "\n\n";
		}
		if ((HUD.Instance.ArmyFlags & OutcastBridge.cmdHUDStatusUpdate.ArmyFlags.IridiumConvoyRunning) != 0)
		{
			Events.text += LocalizationManager.GetTermTranslation("IridiumConvoyRunning") + "\n\n";
		}
		else
		{
			Events.text += LocalizationManager.GetTermTranslation("IridiumConvoyStoped") + "\n\n";
		}
	}
}
