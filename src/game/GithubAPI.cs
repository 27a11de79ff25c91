/*
 * Posts a report as JSON, titled with the build version and carrying its attachments, to Url. A
 * coroutine polls the HTTP task, then passes done whether the post succeeded.
 */
using System;
using System.Collections;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Unity.Cloud.UserReporting;
using UnityEngine;

namespace Melnelin
{
	/// <summary>Sends the bug reports: an HTTP POST of the report, as JSON, to the address in Url.</summary>
	public class GithubAPI : MonoBehaviour
	{
		[SerializeField]
		private string Url;

		/// <summary>
		/// One client is shared by every instance, and a post that runs past 30 seconds is
		/// cancelled and counts as failed.
		/// </summary>
		private static readonly HttpClient _client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

		public void SendUserReport(UserReport report, Action<bool> done)
		{
			StartCoroutine(Send(report, done));
		}

		private IEnumerator Send(UserReport report, Action<bool> done)
		{
			string body = JsonConvert.SerializeObject(new
			{
				title = "User report " + Game.BUILD_VERSION,
				attachments = report.Attachments
			});
			Task<HttpResponseMessage> post = _client.PostAsync(Url, new StringContent(body, Encoding.UTF8, "application/json"));
			while (!post.IsCompleted)
				yield return null;
			bool success = post.Status == TaskStatus.RanToCompletion && post.Result.IsSuccessStatusCode;
			// A faulted task logs its inner exception, a cancelled one logs "timed out", and
			// otherwise the HTTP status is logged.
			Debug.Log(success ? "Report sent" : "Report not sent: " + (post.Exception?.InnerException?.Message ?? (post.IsCanceled ? "timed out" : post.Result.StatusCode.ToString())));
			done(success);
		}
	}
}
