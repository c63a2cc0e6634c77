/*
 * Static helpers that send named Firebase Analytics events with fixed parameter sets. Most events
 * also carry the current challenge day and season read from PlayerProfile, so those need the
 * profile and its current challenge data to exist when called. ViewedAd, TutorialProgress and
 * PeopleAllocated read no profile data, and EndDayStars adds the day but no season. Int values are
 * either cast to long or converted to long implicitly, so they are all logged as integer
 * parameters.
 */
using UnityEngine;
using Firebase;
using Firebase.Analytics;

public class Analytics
{

	/// <summary>
	/// Every public method goes through here; the params array lets each caller pass any number of
	/// parameters, including none.
	/// </summary>
	static void LogEvent(string name, params Parameter[] parameters)
	{
		FirebaseAnalytics.LogEvent(name, parameters);
	}

	public static void SetScreen(string name)
	{
		FirebaseAnalytics.SetCurrentScreen(name, "");
	}

	public static void SpentPremium(int amount, string area)
	{
		LogEvent("spend_premium", 
			new Parameter("amount", (long) amount),
			new Parameter("area", area),
			new Parameter("day", (long) PlayerProfile.Instance().GetCurrentChallengeData().GetCurrentDay()),
			new Parameter("season", (long) PlayerProfile.Instance().Season));
	}

	/// <summary>
	/// Argument order differs from SpentPremium: the source string comes first and is logged under
	/// the area key.
	/// </summary>
	public static void BoughtPremium(string source, int amount)
	{
		LogEvent("bought_premium", 
			new Parameter("area", source),
			new Parameter("amount", (long) amount),
			new Parameter("day", (long) PlayerProfile.Instance().GetCurrentChallengeData().GetCurrentDay()),
			new Parameter("season", (long) PlayerProfile.Instance().Season));
	}

	public static void BoughtResource(string id, int amount)
	{
		LogEvent("bought_resource",
			new Parameter ("resource", id),
			new Parameter ("amount", (long) amount),
			new Parameter("day", (long) PlayerProfile.Instance().GetCurrentChallengeData().GetCurrentDay()),
			new Parameter("season", (long) PlayerProfile.Instance().Season));
	}

	/// <summary>
	/// Same parameters as BoughtResource, but under the collect_resource name.
	/// </summary>
	public static void ResourceCollect(string id, int amount)
	{
		LogEvent("collect_resource",
			new Parameter ("resource", id),
			new Parameter ("amount", (long) amount),
			new Parameter("day", (long) PlayerProfile.Instance().GetCurrentChallengeData().GetCurrentDay()),
			new Parameter("season", (long) PlayerProfile.Instance().Season));
	}

	public static void ViewedAd(string area)
	{
		LogEvent("view_ad",
			new Parameter("area", area));
	}

	public static void Reset(int day, bool full)
	{
		// The bool is sent as 1 or 0 because parameters hold numbers or strings; target_day is the
		// argument, while day is read from the profile at call time.
		LogEvent("reset_to_day",
			new Parameter("target_day", day),
			new Parameter("full_reset", full ? 1 : 0),
			new Parameter("day", (long) PlayerProfile.Instance().GetCurrentChallengeData().GetCurrentDay()),
			new Parameter("season", (long) PlayerProfile.Instance().Season));
	}

	public static void PeopleLeaving(int amount)
	{
		LogEvent("people_leaving",
			new Parameter("amount", amount),
			new Parameter("day", (long) PlayerProfile.Instance().GetCurrentChallengeData().GetCurrentDay()),
			new Parameter("season", (long) PlayerProfile.Instance().Season));
	}

	public static void Gathered(string item, string building)
	{
		LogEvent("gathered",
			new Parameter("item", item),
			new Parameter("building", building),
			new Parameter("day", (long) PlayerProfile.Instance().GetCurrentChallengeData().GetCurrentDay()),
			new Parameter("season", (long) PlayerProfile.Instance().Season));
	}

	/// <summary>
	/// taskId defaults to an empty string when omitted, so task_id is always included.
	/// </summary>
	public static void StartTask(string building, string type, string taskId = "")
	{
		LogEvent("task_start", 
			new Parameter("building", building),
			new Parameter("type", type),
			new Parameter("task_id", taskId),
			new Parameter("day", (long) PlayerProfile.Instance().GetCurrentChallengeData().GetCurrentDay()),
			new Parameter("season", (long) PlayerProfile.Instance().Season));
	}

	public static void CancelTask(string building, string type)
	{
		LogEvent("task_cancel", 
			new Parameter("building", building),
			new Parameter("type", type),
			new Parameter("day", (long) PlayerProfile.Instance().GetCurrentChallengeData().GetCurrentDay()),
			new Parameter("season", (long) PlayerProfile.Instance().Season));
	}

	/// <summary>
	/// Logs the day passed in rather than the profile's current day, and the two can differ at call
	/// time.
	/// </summary>
	public static void StartDay(int day)
	{
		LogEvent("start_day",
			new Parameter("day", day),
			new Parameter("season", (long) PlayerProfile.Instance().Season));
	}

	public static void TutorialProgress(string progress)
	{
		// The event name is built from the argument, e.g. progress "step1" logs tutorial_step1,
		// with no parameters.
		LogEvent("tutorial_" + progress);
	}

	public static void EndDayStars(int stars)
	{
		// Carries day but no season.
		LogEvent("end_day_stars",
			new Parameter("stars", stars),
			new Parameter("day", (long) PlayerProfile.Instance().GetCurrentChallengeData().GetCurrentDay()));
	}

	public static void PeopleAllocated(string mode, int totalPeople)
	{
		// Carries no day or season, so it does not touch PlayerProfile.
		LogEvent("people_allocated",
			new Parameter("mode", mode),
			new Parameter("total_people", totalPeople));
	}

	public static void EndOfDayTime(string time)
	{
		LogEvent("end_of_day_time",
			new Parameter("time", time),
			new Parameter("day", (long) PlayerProfile.Instance().GetCurrentChallengeData().GetCurrentDay()),
			new Parameter("season", (long) PlayerProfile.Instance().Season));
	}

	public static void TaskAttempt(string type, string taskId)
	{
		LogEvent("task_attempt",
			new Parameter("type", type),
			new Parameter("task_id", taskId),
			new Parameter("day", (long) PlayerProfile.Instance().GetCurrentChallengeData().GetCurrentDay()),
			new Parameter("season", (long) PlayerProfile.Instance().Season));
	}

	public static void TaskResult(bool result, string type, string taskId)
	{
		// Success and failure are separate event names with identical parameters.
		string name = result ? "task_success" : "task_fail";
		LogEvent(name,
			new Parameter("type", type),
			new Parameter("task_id", taskId),
			new Parameter("day", (long) PlayerProfile.Instance().GetCurrentChallengeData().GetCurrentDay()),
			new Parameter("season", (long) PlayerProfile.Instance().Season));
	}

	public static void SpinnerRetry()
	{
		// Only day and season are logged.
		LogEvent("spinner_retry",
			new Parameter("day", (long) PlayerProfile.Instance().GetCurrentChallengeData().GetCurrentDay()),
			new Parameter("season", (long) PlayerProfile.Instance().Season));
	}

}
