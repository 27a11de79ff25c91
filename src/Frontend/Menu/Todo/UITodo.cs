/*
 * Shows a to-do tab with two parts, a task tree and job lists. Task entries from the save state
 * are split into text and id, and ids that extend an earlier top-level id become its subtasks. The
 * task tree is redrawn from templates on Show and whenever the director sets the "updateTodo"
 * token. Quest and generic fix jobs fill two category views. A marker follows the selected job
 * each frame, and clicking a job fills a detail panel. Generic jobs can be declined, which removes
 * them from the save state and rebuilds both lists.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Melnelin
{
	public class UITodo : UIGameMenuTab
	{
		public class TaskData
		{
			public string Task;

			public string Id;

			public List<TaskData> Subtasks = new List<TaskData>();
		}

		[SerializeField]
		private GameObject TaskTemplate;

		[SerializeField]
		private GameObject SubtaskTemplate;

		[SerializeField]
		private GameObject SubtaskDoneTemplate;

		[SerializeField]
		private DataCategoryView JobsMain;

		[SerializeField]
		private DataCategoryView JobsWild;

		[SerializeField]
		private Transform Marker;

		[SerializeField]
		private Transform MarkerContainer;

		[SerializeField]
		private Transform TaskContainer;

		[SerializeField]
		private DataTextRenderer DataRenderer;

		[SerializeField]
		private GameObject DetailContainer;

		private List<GameObject> _tasks = new List<GameObject>();

		private DataPointView _markedPoint;

		private void Awake()
		{
			// The templates are only copied from, so they are hidden at start. The detail panel
			// stays closed until a job is clicked.
			TaskTemplate.SetActive(false);
			SubtaskTemplate.SetActive(false);
			SubtaskDoneTemplate.SetActive(false);
			DetailContainer.SetActive(false);
		}

		private void Start()
		{
			Game.Director.OnTokenSet += OnTokenSet;
		}

		private void OnTokenSet(string token)
		{
			if (token != null && token == "updateTodo")
			{
				UpdateTasks();
			}
		}

		public override void Show()
		{
			base.Show();
			UpdateTasks();
			UpdateJobs();
		}

		private void UpdateJobs()
		{
			// Quest jobs fill the main list and generic jobs fill the wild list; jobs in other
			// categories are shown in neither.
			List<SaveState.FixJob> mainJobs = Game.State.fixjobs.FindAll((SaveState.FixJob x) => x.Category == Fixable.JobCategory.Quest);
			string mainTitle = T.UI("ui_jobs_mainjobs");
			UpdateJobList(mainJobs, mainTitle, JobsMain, wildJobs: false);
			List<SaveState.FixJob> wildJobList = Game.State.fixjobs.FindAll((SaveState.FixJob x) => x.Category == Fixable.JobCategory.Generic);
			string title = T.UI("ui_jobs_wildjobs");
			UpdateJobList(wildJobList, title, JobsWild, wildJobs: true);
			// Any previous selection is dropped, and the first main job, or else the first wild
			// job, becomes selected with the marker on it.
			_markedPoint = null;
			HideJobDetail();
			if (JobsMain.Points.Count > 0)
			{
				JobsMain.Points[0].Select();
				_markedPoint = JobsMain.Points[0];
			}
			else if (JobsWild.Points.Count > 0)
			{
				JobsWild.Points[0].Select();
				_markedPoint = JobsWild.Points[0];
			}
			SetMarker(_markedPoint);
		}

		private void Update()
		{
			// Re-placing the marker every frame keeps it on the selected point even when the list
			// layout moves.
			SetMarker(_markedPoint);
		}

		private void UpdateTasks()
		{
			List<TaskData> tasks = new List<TaskData>();
			for (int i = 0; i < Game.State.tasks.Count; i++)
			{
				string entry = Game.State.tasks[i];
				string taskId = null;
				string task = entry;
				TaskData parentTask = null;
				// Entries are "text|id". Entries without '|' have no id and are skipped below.
				if (entry.Contains("|"))
				{
					string[] parts = entry.Split(new char[1] { '|' });
					task = parts[0];
					taskId = parts[1];
					// The parent is the first top-level task whose Id is a prefix of this id. Only
					// top-level tasks are searched, so the tree is at most two levels deep, and a
					// parent must come earlier in the list. Example: "A|a1" and then "B|a1b" makes
					// B a subtask of A.
					parentTask = tasks.Find((TaskData x) => taskId.StartsWith(x.Id));
				}
				if (string.IsNullOrEmpty(taskId))
				{
					continue;
				}
				TaskData newTask = new TaskData
				{
					Task = task,
					Id = taskId
				};
				if (parentTask != null)
				{
					parentTask.Subtasks.Add(newTask);
				}
				else
				{
					tasks.Add(newTask);
				}
			}
			for (int j = 0; j < _tasks.Count; j++)
			{
				// Destroy takes effect only at the end of the frame. Deactivating first keeps the
				// old rows out of the layout pass below.
				_tasks[j].SetActive(false);
				UnityEngine.Object.Destroy(_tasks[j]);
			}
			_tasks.Clear();
			DrawTasks(tasks);
			UpdateBySettings[] updaters = TaskContainer.GetComponentsInChildren<UpdateBySettings>();
			for (int k = 0; k < updaters.Length; k++)
			{
				updaters[k].CheckUpdate();
			}
			for (int l = 0; l < TaskContainer.childCount; l++)
			{
				Transform child = TaskContainer.GetChild(l);
				TMP_Text label = child.GetComponentInChildren<TMP_Text>();
				label.ForceMeshUpdate();
				Vector2 preferredValues = label.GetPreferredValues();
				RectTransform rectTransform = (RectTransform)child.transform;
				Vector2 sizeDelta = rectTransform.sizeDelta;
				// Each row is at least 25 units tall; text wanting 18 gives 25, and text wanting
				// 40 gives 40.
				sizeDelta.y = Mathf.Max(25f, preferredValues.y);
				rectTransform.sizeDelta = sizeDelta;
			}
			LayoutRebuilder.ForceRebuildLayoutImmediate((RectTransform)base.transform);
			Canvas.ForceUpdateCanvases();
		}

		private void DrawTasks(List<TaskData> tasks, int level = 0)
		{
			for (int i = 0; i < tasks.Count; i++)
			{
				TaskData taskData = tasks[i];
				GameObject template = TaskTemplate;
				// A leading '_' marks a task as done.
				bool done = taskData.Task.StartsWith("_");
				// A done top-level task is hidden together with its subtasks. Among subtasks, a
				// done one is skipped when the next one is also done, so each run of done subtasks
				// shows only its last. Example: _a, _b, c draws _b (with the done template) and c.
				if ((level == 0 && done) || (level > 0 && done && i + 1 < tasks.Count && tasks[i + 1].Task.StartsWith("_")))
				{
					continue;
				}
				if (level > 0)
				{
					template = ((!done) ? SubtaskTemplate : SubtaskDoneTemplate);
				}
				if (template == null)
				{
					Debug.Log("!!! NO PREFAB " + taskData.Id);
					// With no template, the task and its subtasks are skipped.
					continue;
				}
				GameObject taskObject = Utils.duplicate(template);
				taskObject.GetComponent<UITask>().SetData(taskData);
				_tasks.Add(taskObject.gameObject);
				if (taskData.Subtasks.Count > 0)
				{
					DrawTasks(taskData.Subtasks, level + 1);
				}
			}
		}

		private void UpdateJobList(List<SaveState.FixJob> jobs, string title, DataCategoryView category, bool wildJobs)
		{
			// An empty list hides its category view and adds no points.
			category.gameObject.SetActive(jobs.Count > 0);
			category.ClearPoints();
			if (jobs.Count <= 0)
			{
				return;
			}
			UIData.Category content = new UIData.Category
			{
				Points = new List<UIData.Point>(),
				DisplayName = title
			};
			TextType.CharacterAudio audio = null;
			foreach (SaveState.FixJob job in jobs)
			{
				// A job that is not Online and has RequiresMindcart set shows the MissingCart icon
				// instead of its own icon.
				Sprite sprite = ((job.State != Fixable.FixableState.Online && job.RequiresMindcart) ? Game.IconData.MissingCart : Game.IconData.GetSimpleSprite(job.Icon, out audio, new List<string> { "fixable" }));
				UIData.Point jobPoint = new UIData.Point
				{
					Icon = sprite,
					Name = $"{job.LocationName}, {job.RegionName} - T{job.ToolGrade}",
					HoverName = (job.DisplayName ?? ""),
					ShowTextAlways = true
				};
				SaveState.FixJob jobData = job;
				jobPoint.ClickHandler = delegate
				{
					OnJobClicked(jobPoint, jobData);
				};
				if (wildJobs)
				{
					// Only generic (wild) jobs get a close handler, so only they can be declined.
					jobPoint.CloseClickHandler = delegate
					{
						OnJobCloseClicked(jobPoint, jobData);
					};
				}
				content.Points.Add(jobPoint);
			}
			category.SetContent(content);
		}

		private void OnJobClicked(UIData.Point jobPoint, SaveState.FixJob jobData)
		{
			Game.Audio.PlayUIHover();
			ShowJobDetail(jobPoint, jobData);
		}

		private void OnJobCloseClicked(UIData.Point jobPoint, SaveState.FixJob jobData)
		{
			Game.Audio.PlayUIClick();
			Game.UI.ModalWindow.Show(T.UI("ui_jobs_decline"), T.UI("ui_jobs_decline_confirm"), T.UI("ui_jobs_keep"), delegate
			{
				DoDecline(jobData);
			}, CancelDecline);
		}

		private void DoDecline(SaveState.FixJob jobData)
		{
			Game.Audio.PlayUIClick();
			// The job is removed from the save state. UpdateJobs then rebuilds both lists,
			// reselects the first job and closes the detail panel.
			Game.State.fixjobs.Remove(jobData);
			UpdateJobs();
		}

		private void CancelDecline()
		{
			Game.Audio.PlayUIClick();
		}

		private void SetMarker(DataPointView pointView)
		{
			_markedPoint = pointView;
			MarkerContainer.gameObject.SetActive(_markedPoint != null);
			if (_markedPoint != null)
			{
				Marker.transform.position = pointView.transform.position;
				// Moved to last sibling so the marker draws above the job points.
				MarkerContainer.SetAsLastSibling();
			}
		}

		private void HideJobDetail()
		{
			DetailContainer.SetActive(false);
		}

		private void ShowJobDetail(UIData.Point jobPoint, SaveState.FixJob jobData)
		{
			DetailContainer.SetActive(true);
			DataPointView view = jobPoint.View;
			SetMarker(view);
			List<string> paragraphs = new List<string>();
			paragraphs.Add(T.UI("ui_jobs_location") + " " + jobData.LocationName + ", " + jobData.RegionName + "\n");
			if (jobData.Rewards.Count > 0)
			{
				string formattedItemList = Fixable.GetFormattedItemList(jobData.Rewards);
				paragraphs.Add(T.UI("ui_jobs_reward") + " " + formattedItemList + "\n");
			}
			if (jobData.Requirements.Count > 0)
			{
				paragraphs.Add(T.UI("ui_jobs_requirements"));
				// Requirements go in as one paragraph; for example, ["a","b"] gives "tags:a,b".
				paragraphs.Add("tags:" + string.Join(",", jobData.Requirements));
			}
			else
			{
				paragraphs.Add(T.UI("ui_jobs_norequirements"));
			}
			DataRenderer.ShowText(jobPoint.HoverName, jobPoint.Icon, paragraphs);
		}
	}
}
