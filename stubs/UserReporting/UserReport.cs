// Stand-in for Unity.Cloud.UserReporting (Unity's user reporting client): a report and its attachments,
// held in memory; the game's own GithubAPI sends them.
using System;
using System.Collections.Generic;

public enum UserReportingState
{
	None = 0,
	CreatingUserReport,
	ShowingForm,
	SubmittingForm
}

namespace Unity.Cloud.UserReporting
{
	public struct UserReportAttachment
	{
		public string Name;
		public string FileName;
		public string ContentType;
		public string DataBase64;

		public UserReportAttachment(string name, string fileName, string contentType, byte[] data)
		{
			Name = name;
			FileName = fileName;
			ContentType = contentType;
			DataBase64 = Convert.ToBase64String(data);
		}
	}

	public class UserReport
	{
		public List<UserReportAttachment> Attachments { get; } = new List<UserReportAttachment>();
	}
}
