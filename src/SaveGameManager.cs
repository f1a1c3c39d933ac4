using System;
using System.IO;
using UnityEngine;

// The save slots' directory: each slot's name and 320x180 screenshot, kept in <persistentDataPath>/SaveGames
// beside the plugin's save (Slot<n>.txt and Slot<n>.png). Slot 7 is the autosave.
public class SaveGameManager : MonoBehaviour
{
	public enum LoadStatus
	{
		Loading,
		Loaded
	}

	public class DirectoryEntry
	{
		public bool Exist;
		public string Name;
		public Texture2D Screenshot;
	}

	/// <summary>
	/// The autosave is the last of the SlotCount slots, which run from 0 to 7.
	/// </summary>
	public const int SlotCount = 8;
	public const int AutoSaveSlot = 7;
	public const int ScreenshotWidth = 320;
	public const int ScreenshotHeight = 180;

	public static SaveGameManager Instance;

	public static event Action<int> OnUserChangedEvent;

	[NonSerialized]
	public bool Ready;

	[NonSerialized]
	public DirectoryEntry[] DirectoryEntries = new DirectoryEntry[SlotCount];

	[NonSerialized]
	public LoadStatus loadDirectoryStatus = LoadStatus.Loading;

	/// <summary>
	/// The slot that SaveSlot last wrote, and the autosave until then.
	/// </summary>
	[NonSerialized]
	public int RetrySlot = AutoSaveSlot;

	[NonSerialized]
	public string SaveName;

	[NonSerialized]
	public Texture2D SaveScreenshot;

	public static string Folder
	{
		get { return Path.Combine(Application.persistentDataPath, "SaveGames"); }
	}

	public bool SavedGameExists
	{
		get
		{
			foreach (DirectoryEntry entry in DirectoryEntries)
			{
				if (entry != null && entry.Exist)
					return true;
			}
			return false;
		}
	}

	// The saves' manager, on an object that outlives the scenes (OptionsManager is in the boot scene: the viewer reads the options too).
	public static void Create()
	{
		// AddComponent runs Awake at once, so Instance is set before Create returns and a second
		// call does nothing.
		if (Instance)
			return;
		GameObject go = new GameObject("SaveGameManager");
		DontDestroyOnLoad(go);
		go.AddComponent<SaveGameManager>();
	}

	public static string SlotPath(int slot, string extension)
	{
		return Path.Combine(Folder, "Slot" + slot + extension);
	}

	private void Awake()
	{
		Instance = this;
		LoadDirectory();
		// Ready is raised only after every slot has been read, which happens synchronously in
		// LoadDirectory.
		Ready = true;
	}

	private void OnDestroy()
	{
		// Only the registered instance clears Instance, so destroying an extra one leaves the live
		// one in place.
		if (Instance == this)
			Instance = null;
	}

	public void LoadDirectory()
	{
		loadDirectoryStatus = LoadStatus.Loading;
		for (int slot = 0; slot < SlotCount; slot++)
		{
			// If a read throws, the entry is still stored as far as it got: Exist can be true with
			// a null Name.
			DirectoryEntry entry = new DirectoryEntry();
			try
			{
				entry.Exist = File.Exists(SlotPath(slot, ".txt"));
				if (entry.Exist)
				{
					entry.Name = File.ReadAllText(SlotPath(slot, ".txt")).Trim();
					if (File.Exists(SlotPath(slot, ".png")))
					{
						// LoadImage gives the texture the PNG's own size, so 320x180 is only a
						// starting size.
						entry.Screenshot = new Texture2D(ScreenshotWidth, ScreenshotHeight);
						entry.Screenshot.LoadImage(File.ReadAllBytes(SlotPath(slot, ".png")));
					}
				}
			}
			catch (Exception e)
			{
				Debug.LogError("Couldn't read save slot " + slot + ": " + e.Message);
			}
			DirectoryEntries[slot] = entry;
		}
		loadDirectoryStatus = LoadStatus.Loaded;
	}

	public void CreateSaveNameAndScreenshot()
	{
		// This is the world id and a space, then the local time as year-month-day hour:minute.
		// With no bridge, it is the time alone.
		SaveName = (OutcastBridge.Instance ? OutcastBridge.Instance.worldId + " " : string.Empty) + DateTime.Now.ToString("yyyy-MM-dd HH:mm");
		SaveScreenshot = new Texture2D(ScreenshotWidth, ScreenshotHeight);
		if (Cameraman.Instance)
			Cameraman.Instance.TakeScreenshot(SaveScreenshot);
	}

	// Called when the plugin has saved the game in a slot: stores the slot's name and screenshot
	// (made now if CreateSaveNameAndScreenshot was not called first, as for the autosave).
	public void SaveSlot(int slot)
	{
		if (SaveScreenshot == null)
			CreateSaveNameAndScreenshot();
		try
		{
			Directory.CreateDirectory(Folder);
			File.WriteAllText(SlotPath(slot, ".txt"), SaveName);
			File.WriteAllBytes(SlotPath(slot, ".png"), SaveScreenshot.EncodeToPNG());
		}
		catch (Exception e)
		{
			Debug.LogError("Couldn't write save slot " + slot + ": " + e.Message);
		}
		// Textures are not freed by the garbage collector, so the old screenshot is destroyed
		// before its entry is replaced.
		if (DirectoryEntries[slot] != null && DirectoryEntries[slot].Screenshot)
			Destroy(DirectoryEntries[slot].Screenshot);
		// The entry is updated even when the write failed, so the slot shows as saved.
		DirectoryEntries[slot] = new DirectoryEntry { Exist = true, Name = SaveName, Screenshot = SaveScreenshot };
		RetrySlot = slot;
		// Cleared so that the next SaveSlot makes a fresh name and screenshot instead of reusing
		// this texture, which the entry now owns.
		SaveName = null;
		SaveScreenshot = null;
	}
}
