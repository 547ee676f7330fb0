/*
 * Runs leaderboard reads and score uploads as chains of coroutines driven by a static stack, which
 * InternalUpdate advances once per frame. A public call can start only one top-level chain; while
 * a chain is running, further calls fail at once through their callback. A top-level routine
 * pushes DoWait sub-actions that poll the leaderboard state. Because only the top of the stack
 * advances, the parent routine resumes only after its sub-action finishes. Yielding ActionFailed
 * empties the whole stack and abandons the chain. Results come back only through callbacks.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LeaderboardManager : StaticManager
{
	private delegate void DoWaitFailCallback(string message);
	public enum StatSubmitResult { SUCCESS, FAIL };
	public delegate void StatSubmissionComplete(StatSubmitResult result, string errorString);

	

	public override void Initialize()
	{
		Reset();
	}

	public override void Reset()
	{

	}

	public static bool CheckNameForAllowedCharacters(string name)
	{
		// A name passes only if every character code is at most 255; an empty name passes, and a
		// null name throws on ToCharArray.
		char[] nameChars = name.ToCharArray();
		foreach (char c in nameChars)
		{
			if ((int)c > 255)
			{
				return false;
			}
		}
		return true;
	}

	public void GetRankData(LeaderboardMenu.OnRankDataRetrieved callback, int offset, int count, LeaderboardMenu.View view, GameManager.Difficulty difficulty, GameManager.PlayMode mode)
	{
		IEnumerator routine = GetRankDataPc(callback, offset, count, view, difficulty, mode);
		// If another chain is already running, the request is refused and the caller gets
		// ERROR_EXIT at once.
		if (!SteamAsyncActions.AddAction(routine))
		{
			callback(null, LeaderboardMenu.Status.ERROR_EXIT);
		}
	}

	public override void InternalUpdate(float time, float deltaTime)
	{
		SteamAsyncActions.Update();
	}

	public override void OnDestroy()
	{

	}

	public void SubmitStatistics(GameManager.PlayMode mode, GameManager.Difficulty difficulty, Dictionary<GameManager.Statistic, float> stats, StatSubmissionComplete callback)
	{
		
		if (Platform.IsSteam)
		{
			// Only one top-level Steam action may run at a time. If one is busy, the submission
			// fails at once with an empty message.
			if (!SteamAsyncActions.AddAction(SubmitScoreAction(mode, difficulty, stats, callback)))
			{
				callback(StatSubmitResult.FAIL, string.Empty);
			}
		}
		else
		{
			// On non-Steam platforms submission fails right away with the localized "not online"
			// message.
			callback(StatSubmitResult.FAIL, Localize.Get("error_not_online", Localize.Type.System));
		}
	}

	public string GetLeaderboardName(GameManager.Difficulty difficulty, GameManager.PlayMode mode)
	{
		string name = "LEADERBOARD";

		// Any difficulty other than Normal maps to HARD, and any mode other than BOY or GIRL maps
		// to COOP. Example: Normal with BOY gives "LEADERBOARD_NORMAL_SINGLEPLAYER".
		if (difficulty == GameManager.Difficulty.Normal)
		{
			name += "_NORMAL";
		}
		else
		{
			name += "_HARD";
		}

		if ((mode == GameManager.PlayMode.BOY) || (mode == GameManager.PlayMode.GIRL))
		{
			name += "_SINGLEPLAYER";
		}
		else
		{
			name += "_COOP";
		}


		return name;
	}

	private IEnumerator DoWait(bool initializeFailed, DoWaitFailCallback failCallback, string message)
	{
		Debug.Log("Leaderboard: " + message);
		// When the starting call has already returned false, the failure is reported and
		// ActionFailed makes Update clear the stack, so the polling below never runs.
		if (initializeFailed)
		{
			Debug.Log(Localize.Get("Error: " + message));
			failCallback(Localize.Get("Error: Initializing " + message));
			yield return new SteamAsyncActions.ActionFailed();
		}

		// Yields one step per frame while the state is 2. A state of 3 afterwards is reported
		// through failCallback and ends the chain.
		while (Steam.LeaderboardState() == 2)
		{
			yield return true;
		}

		if (Steam.LeaderboardState() == 3)
		{
			Debug.Log(Localize.Get("Error: " + message));
			failCallback(Localize.Get("Error: " + message));
			yield return new SteamAsyncActions.ActionFailed();
		}
	}

	private class SteamAsyncActions
	{
		public class ActionFailed
		{
		}

		private static Stack<IEnumerator> _actions = null;

		/// <summary>
		/// A non-null stack means a chain is still running, so the new action is rejected rather
		/// than queued.
		/// </summary>
		public static bool AddAction(IEnumerator action)
		{
			if (_actions != null)
			{
				return false;
			}

			_actions = new Stack<IEnumerator>();
			_actions.Push(action);

			return true;
		}

		public static bool AddSubAction(IEnumerator action)
		{
			// Pushing a sub-action makes it the top of the stack, so the next Update advances it
			// instead of the caller.
			_actions.Push(action);
			return true;
		}

		public static void Update()
		{
			if (_actions == null || _actions.Count == 0)
			{
				return;
			}

			// A finished enumerator is popped, which lets its parent resume on the next frame.
			if (!_actions.Peek().MoveNext())
			{
				_actions.Pop();
			}
			else if (_actions.Peek().Current is ActionFailed)
			{
				_actions.Clear();
			}

			if (_actions.Count == 0)
			{
				// Dropping the stack to null is what allows AddAction to accept the next top-level
				// chain.
				_actions = null;
			}
		}
	}


	#region Pc

	public IEnumerator GetRankDataPc(LeaderboardMenu.OnRankDataRetrieved callback, int offset, int count, LeaderboardMenu.View view, GameManager.Difficulty difficulty, GameManager.PlayMode mode)
	{
		if (!Platform.IsSteam)
		{
			callback(null, LeaderboardMenu.Status.ERROR_EXIT);
			// The callback fires first, then ActionFailed clears the stack, so the code below is
			// not reached outside Steam.
			yield return new SteamAsyncActions.ActionFailed();
		}

		DoWaitFailCallback failCallback = delegate(string message) { callback(null, LeaderboardMenu.Status.ERROR); };

		string leaderboardName = GetLeaderboardName(difficulty, mode);
		IEnumerator action = DoWait(!Steam.LeaderboardFind(leaderboardName), failCallback, "Finding Leaderboard");
		SteamAsyncActions.AddSubAction(action);
		// Suspends here until the find sub-action has finished polling.
		yield return true;

		Debug.Log("Offset: " + offset + ", Count: " + count);
		Steam.LeaderboardRequest requestType = Steam.LeaderboardRequest.GLOBAL;

		if (view == LeaderboardMenu.View.OVERALL)
		{
			// OVERALL and FRIENDS pass an end position instead of a length: offset 10 with count
			// 20 sends 10 and 30. MYSCORE ignores the caller's values and always sends -4 and 5.
			count = offset + count;
		}
		else if (view == LeaderboardMenu.View.MYSCORE)
		{
			requestType = Steam.LeaderboardRequest.GLOBALAROUNDUSER;
			offset = -4;
			count = 5;
		}
		else if (view == LeaderboardMenu.View.FRIENDS)
		{
			requestType = Steam.LeaderboardRequest.FRIENDS;
			count = offset + count;
		}

		action = DoWait(!Steam.LeaderboardDownloadScores(requestType, offset, count), failCallback, "Download Score From Leaderboard");
		SteamAsyncActions.AddSubAction(action);
		yield return true;

		LeaderboardMenu.RankDataSet rankDataSet = new LeaderboardMenu.RankDataSet(view, difficulty, mode);
		int totalEntries = Steam.LeaderboardTotalEntryCount();

		List<Steam.LeaderboardEntry> entries = new List<Steam.LeaderboardEntry>();
		List<Steam.LeaderboardDetails> details = new List<Steam.LeaderboardDetails>();
		bool done = false;
		int index = 0;
		// Entries are read by index until LeaderboardGetEntry returns false.
		while (!done)
		{
			Steam.LeaderboardEntry entry = new Steam.LeaderboardEntry();
			Steam.LeaderboardDetails detail = new Steam.LeaderboardDetails();
			if (!Steam.LeaderboardGetEntry(index, ref entry, ref detail))
			{
				break;
			}
			entries.Add(entry);
			details.Add(detail);
			++index;
		}

		if (entries.Count == 0)
		{
			// An empty result still reports SUCCESS, with a fresh set whose totals and elements
			// are left at their defaults.
			callback(new LeaderboardMenu.RankDataSet(view, difficulty, mode), LeaderboardMenu.Status.SUCCESS);
			yield break;
		}

		if (view == LeaderboardMenu.View.OVERALL)
		{
			// Example: 100 entries in total, first rank 11, 20 rows returned gives 100 - 10 - 20 =
			// 70 > 0, so more pages follow, and the offset is 10.
			rankDataSet._moreAfter = (totalEntries - (entries[0].Rank - 1) - (entries.Count)) > 0;
			rankDataSet._offset = entries[0].Rank - 1;
		}
		else
		{
			rankDataSet._moreAfter = false;
			rankDataSet._offset = 0;
		}
		rankDataSet._view = view;
		rankDataSet._current = null;

		// This organises the entries and details into something we know how to use
		List<LeaderboardMenu.RankData> rankData = new List<LeaderboardMenu.RankData>();
		for (int i = 0; i < entries.Count; ++i)
		{
			// Rows with rank 0 are skipped, so the array can be shorter than entries.
			if (entries[i].Rank == 0)
			{
				continue;
			}

			Dictionary<GameManager.Statistic, float> stats = Steam.LeaderboardDetailsRead(details[i]);

			LeaderboardMenu.RankData dataElement = new LeaderboardMenu.RankData();
			dataElement._stats = new LeaderboardMenu.RankStatistics();
			dataElement._stats._statistics = new Dictionary<GameManager.Statistic, float>();

			// Each of these eight statistics must be present in the dictionary; a missing key
			// throws KeyNotFoundException.
			dataElement._stats._statistics[GameManager.Statistic.AIR_TIME] = stats[GameManager.Statistic.AIR_TIME];
			dataElement._stats._statistics[GameManager.Statistic.ITEMS_USED] = stats[GameManager.Statistic.ITEMS_USED];
			dataElement._stats._statistics[GameManager.Statistic.PLAY_TIME] = stats[GameManager.Statistic.PLAY_TIME];
			dataElement._stats._statistics[GameManager.Statistic.SECRET_CONSTELLATIONS] = stats[GameManager.Statistic.SECRET_CONSTELLATIONS];
			dataElement._stats._statistics[GameManager.Statistic.SECRET_ROOMS] = stats[GameManager.Statistic.SECRET_ROOMS];
			dataElement._stats._statistics[GameManager.Statistic.SOUVENIRS_FOUND] = stats[GameManager.Statistic.SOUVENIRS_FOUND];
			dataElement._stats._statistics[GameManager.Statistic.STARS_COLLECTED] = stats[GameManager.Statistic.STARS_COLLECTED];
			dataElement._stats._statistics[GameManager.Statistic.TIMES_DIED] = stats[GameManager.Statistic.TIMES_DIED];


			dataElement._score = System.Convert.ToUInt64(entries[i].Score);
			dataElement._name = Steam.GetSteamName(entries[i].UserId);

			dataElement._rank = (uint)entries[i].Rank;

			if (view == LeaderboardMenu.View.MYSCORE)
			{
				// Only the MYSCORE view marks the current user's row as _current.
				if (entries[i].UserId == Steam.SteamUserID())
				{
					rankDataSet._current = dataElement;
				}
			}
			rankData.Add(dataElement);
		}
		
		rankDataSet._dataElements = rankData.ToArray();
		rankDataSet._totalRecords = (uint)totalEntries;
		callback(rankDataSet, LeaderboardMenu.Status.SUCCESS);
	}

	public IEnumerator SubmitScoreAction(GameManager.PlayMode mode, GameManager.Difficulty difficulty, Dictionary<GameManager.Statistic, float> stats, StatSubmissionComplete callback)
	{
		string leaderboardName = GetLeaderboardName(difficulty, mode);

		DoWaitFailCallback failCallback = delegate(string message) { callback(StatSubmitResult.FAIL, message); };
		// AddSubAction returns true, and yielding that value pauses this routine until the find
		// sub-action completes.
		yield return SteamAsyncActions.AddSubAction(DoWait(!Steam.LeaderboardFind(leaderboardName), failCallback, "Finding Leaderboard"));

		// The uploaded score is the play time in whole milliseconds: 61.5 seconds becomes 61500,
		// rounded to the nearest integer by Convert.ToInt32.
		float playTimeMilli = stats[GameManager.Statistic.PLAY_TIME] * 1000.0f;
		int playTime = System.Convert.ToInt32(playTimeMilli);

		Steam.LeaderboardDetails details = Steam.LeaderboardDetailsCreate(stats);

		yield return SteamAsyncActions.AddSubAction(DoWait(!Steam.LeaderboardUploadScore(playTime, Steam.LeaderboardUploadMethod.KEEPBESTSCORE, true, ref details), failCallback, "Uploading Score: " + playTime + " To Leaderboard"));

		// Print result for debug purposes
		bool scoreChanged = false;
		int newRank = 0;
		int prevRank = 0;
		if (Steam.UploadScoreResult(ref scoreChanged, ref newRank, ref prevRank))
		{
			Debug.Log("Score Changed: " + scoreChanged + " Prev Rank: " + prevRank + " New Rank: " + newRank);
		}

		// When stats are not ready, no stats are written, yet SUCCESS is still reported below.
		if (Steam.StatsReady())
		{
			Steam.StatsGet storedStats = new Steam.StatsGet();
			float storedPlayTime = storedStats.Float(GameManager.Statistic.PLAY_TIME.ToString());
			if (!storedStats.Success())
			{
				callback(StatSubmitResult.FAIL, Localize.Get("error_not_online", Localize.Type.System));
				yield break;
			}

			// All stats are stored only when there is no stored play time (0) or the new play time
			// is lower. Names containing "_TIME" are written as floats, the rest as rounded ints.
			if (storedPlayTime == 0.0f || stats[GameManager.Statistic.PLAY_TIME] < storedPlayTime)
			{
				foreach (KeyValuePair<GameManager.Statistic, float> stat in stats)
				{
					Debug.Log("Key/Value: " + stat.Key + "/" + stat.Value);
					if (stat.Key.ToString().Contains("_TIME"))
					{
						Steam.StatsSetFloat(stat.Key.ToString(), stat.Value);
					}
					else
					{
						Steam.StatsSetInt(stat.Key.ToString(), System.Convert.ToInt32(stat.Value));
					}
				}
				Steam.StatsStore();
			}
		}

		Debug.Log("this.Done()");
		callback(StatSubmitResult.SUCCESS, string.Empty);
	}
	#endregion
}
