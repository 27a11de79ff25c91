// Stand-in for the user reporting sample's UserReportingScript (global namespace), with the game's own
// additions OnReportCreated and SendUserReportCallback: creating a report raises OnReportCreated and
// shows the form; submitting it hands the report to SendUserReportCallback.
using System;
using Unity.Cloud.UserReporting;
using UnityEngine;

public class UserReportingScript : MonoBehaviour
{
	/// <summary>Sends a report, then calls its second argument with whether the sending succeeded.</summary>
	public Action<UserReport, Action<bool>> SendUserReportCallback;

	public event Action<UserReport> OnReportCreated;

	public UserReportingState State { get; private set; }

	/// <summary>Stand-in only: the report shown in the form, or null.</summary>
	public UserReport CurrentUserReport { get; private set; }

	/// <summary>Stand-in only: the outcome the last sending reported.</summary>
	public bool LastSendSucceeded { get; private set; }

	public void CreateUserReport()
	{
		State = UserReportingState.CreatingUserReport;
		CurrentUserReport = new UserReport();
		OnReportCreated?.Invoke(CurrentUserReport);
		State = UserReportingState.ShowingForm;
	}

	/// <summary>Stand-in only: what the form's submit button does. State stays SubmittingForm until the
	/// callback reports the outcome, then goes back to None.</summary>
	public void SubmitUserReport()
	{
		if (State != UserReportingState.ShowingForm)
			return;
		State = UserReportingState.SubmittingForm;
		Action<bool> done = success =>
		{
			LastSendSucceeded = success;
			CurrentUserReport = null;
			State = UserReportingState.None;
		};
		if (SendUserReportCallback != null)
			SendUserReportCallback(CurrentUserReport, done);
		else
			done(false);
	}
}
