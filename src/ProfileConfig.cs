/*
 * A ScriptableObject asset that drives an automated profiling run. StartProfiling, run as a
 * coroutine, waits for the OutcastBridge singleton, turns on invincibility, then loads each listed
 * world by console command and plays each of that world's movies in order. The loop and the
 * AfterLoadingWorld handler share the worldLoaded flag: the loop clears it before sending the load
 * command, the handler sets it, and WaitUntilWorldIsLoaded polls it. WaitEndOfMovie polls the
 * Cameraman's cinematic state before the next movie command is sent.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

[CreateAssetMenu(menuName = "ProfileConfig", order = 200)]
public class ProfileConfig : ScriptableObject
{
	bool worldLoaded = false;
	public string logFileName = "gameProfile";
	public string[] saveGameSlots = new string[]
	{
		"0",
		"1",
		"2",
		"3",
	};

	/// <summary>
	/// Pairs a world with the movies played after it loads; array order sets the playback order.
	/// </summary>
	public struct Movie
	{
		public string worldName;
		public string[] movieNames;
	}

	public Movie[] movies =
	{
		new Movie
		{
			worldName = "temples",
			movieNames = new string[] { "vent_camp", "stairs_up", "stairs_up_good", "town_party", "temp_card", "flame" }
		}
		,
		new Movie
		{
			worldName = "ville",
			movieNames = new string[] { "marion_house", "rebel", "vil_party" }
		}
		,
		new Movie
		{
			worldName = "montagne",
			movieNames = new string[] { "real_mou_fly", "blow_mine", "mou_party", "mon_soldiers" }
		}
		,
		new Movie
		{
			worldName = "foret",
			movieNames = new string[] { "cutter_trap", "cutter_free", "for_card", "pipe", "foret_ball", "foret_end", "foret_end_x", "foret_end_xx" }
		}
		,
		new Movie
		{
			worldName = "marches",
			movieNames = new string[] { "sunk_gate", "daro_battle", "daro_done", "mar_party", "light", "rex", "mar_card" }
		}
		,
		new Movie
		{
			worldName = "neige",
			movieNames = new string[] { "cutter_wake", "cutter_call" }
		}
	};

	public IEnumerator StartProfiling()
	{
		// wait for the bridge to exist
		while (OutcastBridge.Instance == null) yield return null;

		// wait for the game to start
		yield return new WaitForSeconds(10);

		// set the player as invincible
		OutcastBridge.CallCommand("invincibility");

		// for each movie, in each world
		OutcastBridge.Instance.AfterLoadingWorldEvent += OnAfterLoadingWorld;
		foreach (Movie movie in movies)
		{
			// Load the world
			worldLoaded = false;
			// Builds the console command from the world name, e.g. "game temples".
			OutcastBridge.CallCommand("game " + movie.worldName);

			// wait for it to be loaded
			yield return WaitUntilWorldIsLoaded(5);

			// play each movie
			for (int i = 0; i < movie.movieNames.Length; ++i)
			{
				// Builds the play command from the movie name, e.g. "play vent_camp".
				OutcastBridge.CallCommand("play " + movie.movieNames[i]);

				yield return WaitEndOfMovie(2);
			}
		}

		// wait forever
		while (true) yield return null;
	}

	IEnumerator WaitUntilWorldIsLoaded(float seconds)
	{
		// wait for the world to be loaded
		while (!worldLoaded)
			yield return null;

		// wait an additional (arbitrary) time
		worldLoaded = false;

		// Extra settling time after the load event; the caller passes 5 seconds.
		yield return new WaitForSeconds(seconds);
	}

	void OnAfterLoadingWorld(OutcastBridge.WorldId worldId)
	{
		worldLoaded = true;
	}

	IEnumerator WaitEndOfMovie(float seconds)
	{
		// Two frames are yielded before polling so the play command can take effect; polling at
		// once could read a cinematic that has not started yet as finished.
		yield return null;
		yield return null;

		while (Cameraman.Instance.IsInCinematic)
		{
			yield return null;
		}

		yield return new WaitForSeconds(seconds);
	}
}
