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
		ReputationBar.fillAmount = HUD.Instance.CutterReputation * 0.5f + 0.5f;
		EnemiesMoneyBar.fillAmount = HUD.Instance.ArmyMoney;
		EnemiesFoodBar.fillAmount = HUD.Instance.ArmyFood;
		EnemiesIridiumBar.fillAmount = HUD.Instance.ArmyIridium;
		MainProgression.text = LocalizationManager.GetTermTranslation("MainProgression") + " " + HUD.Instance.MainProgression + " %";
		SubProgression.text = LocalizationManager.GetTermTranslation("SubProgression") + " " + HUD.Instance.SubProgression + " %";
		Events.text = string.Empty;
		if ((HUD.Instance.ArmyFlags & OutcastBridge.cmdHUDStatusUpdate.ArmyFlags.LowMoney) != 0)
		{
			Text events = Events;
			events.text = events.text + LocalizationManager.GetTermTranslation("LowMoney") + "\n\n";
		}
		if ((HUD.Instance.ArmyFlags & OutcastBridge.cmdHUDStatusUpdate.ArmyFlags.HighMoney) != 0)
		{
			Text events2 = Events;
			events2.text = events2.text + LocalizationManager.GetTermTranslation("HighMoney") + "\n\n";
		}
		if ((HUD.Instance.ArmyFlags & OutcastBridge.cmdHUDStatusUpdate.ArmyFlags.LowFood) != 0)
		{
			Text events3 = Events;
			events3.text = events3.text + LocalizationManager.GetTermTranslation("LowFood") + "\n\n";
		}
		if ((HUD.Instance.ArmyFlags & OutcastBridge.cmdHUDStatusUpdate.ArmyFlags.HighFood) != 0)
		{
			Text events4 = Events;
			events4.text = events4.text + LocalizationManager.GetTermTranslation("HighFood") + "\n\n";
		}
		if ((HUD.Instance.ArmyFlags & OutcastBridge.cmdHUDStatusUpdate.ArmyFlags.LowIridium) != 0)
		{
			Text events5 = Events;
			events5.text = events5.text + LocalizationManager.GetTermTranslation("LowIridium") + "\n\n";
		}
		if ((HUD.Instance.ArmyFlags & OutcastBridge.cmdHUDStatusUpdate.ArmyFlags.HighIridium) != 0)
		{
			Text events6 = Events;
			events6.text = events6.text + LocalizationManager.GetTermTranslation("HighIridium") + "\n\n";
		}
		if ((HUD.Instance.ArmyFlags & OutcastBridge.cmdHUDStatusUpdate.ArmyFlags.LowFoodInMarches) != 0)
		{
			Text events7 = Events;
			events7.text = events7.text + LocalizationManager.GetTermTranslation("LowFoodInMarches") + "\n\n";
		}
		if ((HUD.Instance.ArmyFlags & OutcastBridge.cmdHUDStatusUpdate.ArmyFlags.HighFoodInMarches) != 0)
		{
			Text events8 = Events;
			events8.text = events8.text + LocalizationManager.GetTermTranslation("HighFoodInMarches") + "\n\n";
		}
		if ((HUD.Instance.ArmyFlags & OutcastBridge.cmdHUDStatusUpdate.ArmyFlags.LowFoodInTemples) != 0)
		{
			Text events9 = Events;
			events9.text = events9.text + LocalizationManager.GetTermTranslation("LowFoodInTemples") + "\n\n";
		}
		if ((HUD.Instance.ArmyFlags & OutcastBridge.cmdHUDStatusUpdate.ArmyFlags.HighFoodInTemples) != 0)
		{
			Text events10 = Events;
			events10.text = events10.text + LocalizationManager.GetTermTranslation("HighFoodInTemples") + "\n\n";
		}
		if ((HUD.Instance.ArmyFlags & OutcastBridge.cmdHUDStatusUpdate.ArmyFlags.FoodConvoyInTemplesRunning) != 0)
		{
			Text events11 = Events;
			events11.text = events11.text + LocalizationManager.GetTermTranslation("FoodConvoyInTemplesRunning") + "\n\n";
		}
		else
		{
			Text events12 = Events;
			events12.text = events12.text + LocalizationManager.GetTermTranslation("FoodConvoyInTemplesStoped") + "\n\n";
		}
		if ((HUD.Instance.ArmyFlags & OutcastBridge.cmdHUDStatusUpdate.ArmyFlags.FoodConvoyInMarchesRunning) != 0)
		{
			Text events13 = Events;
			events13.text = events13.text + LocalizationManager.GetTermTranslation("FoodConvoyInMarchesRunning") + "\n\n";
		}
		else
		{
			Text events14 = Events;
			events14.text = events14.text + LocalizationManager.GetTermTranslation("FoodConvoyInMarchesStoped") + "\n\n";
		}
		if ((HUD.Instance.ArmyFlags & OutcastBridge.cmdHUDStatusUpdate.ArmyFlags.MoneyConvoyRunning) != 0)
		{
			Text events15 = Events;
			events15.text = events15.text + LocalizationManager.GetTermTranslation("MoneyConvoyRunning") + "\n\n";
		}
		else
		{
			Text events16 = Events;
			events16.text = events16.text + LocalizationManager.GetTermTranslation("MoneyConvoyStoped") + "\n\n";
		}
		if ((HUD.Instance.ArmyFlags & OutcastBridge.cmdHUDStatusUpdate.ArmyFlags.IridiumConvoyRunning) != 0)
		{
			Text events17 = Events;
			events17.text = events17.text + LocalizationManager.GetTermTranslation("IridiumConvoyRunning") + "\n\n";
		}
		else
		{
			Text events18 = Events;
			events18.text = events18.text + LocalizationManager.GetTermTranslation("IridiumConvoyStoped") + "\n\n";
		}
	}
}
