/*
 * Exposes the active aggregator's scheduler over HTTP under the "scheduler" route. It runs, stores
 * and reports on the schedule, and edits events, their tasks, sample infos, group and single
 * actions and sync lines, plus peripheral device settings and a one-shot single analysis. Most
 * endpoints read a JSON body through ReadBody, find their target through GetEvent and GetTask
 * starting from the static Scheduler property, change that object in place, and answer with Json
 * or a status code. The controller keeps no state between requests beyond its static options and
 * key arrays, because Manager and Scheduler look up the active aggregator on every access. Fill,
 * CheckVialNumber and ApplyPeripheralSettings use reflection to reach properties by name. The
 * single-analysis path checks the request, builds one run-once event, removes every other event
 * and then starts the scheduler.
 */
using Rennodex.Converter.Logger;
using Rennodex.Panel.Aggregator.Scheduler.Communication;
using Rennodex.Panel.Aggregator.Scheduler.Helpers;
using Rennodex.Panel.Aggregator.Scheduler.Model;
using Rennodex.Panel.Aggregator.Scheduler.Proxy;
using Rennodex.Panel.Aggregator.Scheduler.Tasks.Analysis;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Instrument.Aggregator;
using Rennodex.Panel.Instrument.Aggregator.Nc;
using Rennodex.Panel.Instrument.Aggregator.Nc.Analysing;
using Rennodex.Panel.Peripheral.Common;
using Rennodex.Panel.Plugin.Common;
using Rennodex.Panel3.Helpers;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace Rennodex.Panel3.Controllers
{
	[Route("scheduler")]
	[ApiController]
	public partial class SchedulerController : ControllerBase
	{
		#region Private members

		/// <summary>
		/// Shared by Json and ReadBody so requests and responses use one format. A null naming
		/// policy keeps C# property names as they are, while case-insensitive matching still
		/// accepts camelCase input. Named float literals let NaN and Infinity pass, and null
		/// properties are left out of responses.
		/// </summary>
		private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions
		{
			PropertyNamingPolicy = null,
			PropertyNameCaseInsensitive = true,
			MaxDepth = 10_000,
			NumberHandling = System.Text.Json.Serialization.JsonNumberHandling.AllowNamedFloatingPointLiterals,
			DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull,
			AllowOutOfOrderMetadataProperties = true,
		};

		/// <summary>
		/// Order matters to GetModeValue: "Id" is tried before "MethodId", so a mode carrying both
		/// reports its Id.
		/// </summary>
		private static readonly string[] ModeIdKeys = new[] { "Id", "MethodId" };
		/// <summary>
		/// Likewise "Name" wins over "MethodName" when both hold text.
		/// </summary>
		private static readonly string[] ModeNameKeys = new[] { "Name", "MethodName" };

		/// <summary>
		/// Evaluated on every access. It is null when there is no active aggregator or when its
		/// scheduler is not a SchedulerManager.
		/// </summary>
		private static SchedulerManager Manager => AggregatorManager.Instance.ActiveAggregator?.Scheduler as SchedulerManager;
		/// <summary>
		/// Null whenever Manager is null, which is why most endpoints test it before touching
		/// events.
		/// </summary>
		private static Scheduler Scheduler => Manager?.Scheduler;
		#endregion

		#region Schedule control

		/// <summary>
		/// Start and Stop call the aggregator's scheduler directly, without the SchedulerManager
		/// cast that Pause goes through.
		/// </summary>
		[HttpPost("start")]
		[Helpers.Auth("modify_sequence")]
		public IActionResult Start()
		{
			AggregatorManager.Instance.ActiveAggregator.Scheduler.Start();
			return Ok();
		}

		[HttpPost("stop")]
		[Helpers.Auth("modify_sequence")]
		public IActionResult Stop()
		{
			AggregatorManager.Instance.ActiveAggregator.Scheduler.Stop();
			return Ok();
		}

		[HttpPost("pause")]
		[Helpers.Auth("modify_sequence")]
		public IActionResult Pause()
		{
			Debug(nameof(Pause));
			// With no SchedulerManager this does nothing and still answers Ok.
			Manager?.Pause();
			return Ok();
		}

		#endregion

		#region Schedule IO

		[HttpGet("plans")]
		public IActionResult GetPlans()
		{
			// Uses a hard cast, so a scheduler of another type raises an exception here instead of
			// returning an empty list.
			return Ok(((SchedulerManager)AggregatorManager.Instance.ActiveAggregator.Scheduler).GetStoredSChedulerNames());
		}

		[HttpGet("save")]
		public IActionResult Save([FromQuery] string name)
		{
			var scheduler = AggregatorManager.Instance.ActiveAggregator.Scheduler as SchedulerManager;
			scheduler.SaveByName(name);
			return Ok();
		}

		[HttpPost("load")]
		[Helpers.Auth("modify_sequence")]
		public IActionResult Load([FromQuery] string name)
		{
			var scheduler = AggregatorManager.Instance.ActiveAggregator.Scheduler as SchedulerManager;
			scheduler.LoadByName(name);
			return Ok();
		}

		#endregion

		#region Status

		[HttpGet("status")]
		public IActionResult GetStatus()
		{
			return Ok(AggregatorManager.Instance.ActiveAggregator.Scheduler.GetStatus());
		}

		#endregion

		#region Scheduler IO

		[HttpGet]
		[Route("GetScheduler")]
		public IActionResult GetScheduler()
		{
			// Serializes the whole scheduler into memory and returns it as a download. The
			// timestamp uses hyphens in the time part so the name stays a valid file name.
			using (var stream = new MemoryStream())
			{
				AggregatorManager.Instance.ActiveAggregator.Scheduler.Save(stream);
				var fileName = "Scheduler_" + DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss") + ".scheduler";
				return File(stream.ToArray(), "application/xml", fileName);
			}
		}

		[HttpPost]
		[Route("SetScheduler")]
		[Helpers.Auth("modify_sequence")]
		public IActionResult SetScheduler()
		{
			// Only the first uploaded file is read.
			var file = Request.Form.Files[0];
			using (var stream = file.OpenReadStream())
			{
				// The comparison is case-sensitive. A file with any other extension is not loaded,
				// yet the response is still Ok.
				if (Path.GetExtension(file.FileName) == ".scheduler")
				{
					// The running schedule is stopped before the uploaded one replaces it.
					AggregatorManager.Instance.ActiveAggregator.Scheduler.Stop();
					AggregatorManager.Instance.ActiveAggregator.Scheduler.Load(stream);
					return Ok();
				}
				return Ok();
			}
		}
		#endregion

		#region Log

		[HttpGet("log")]
		public IActionResult GetLog()
		{
			// Yields a JSON null when there is no manager or no log.
			return Json(Manager?.Log?.Messages.ToArray());
		}
		#endregion

		#region Proxy

		[HttpGet("proxy")]
		public IActionResult GetSchedulerProxy()
		{
			Debug(nameof(GetSchedulerProxy));
			return Json(Scheduler?.ToProxy());
		}

		[HttpPost("proxy")]
		[Helpers.Auth("modify_sequence")]
		public async Task<IActionResult> SetSchedulerProxy()
		{
			Debug(nameof(SetSchedulerProxy));
			// A malformed body makes ReadBody return null, which is answered with BadRequest
			// before checking whether a scheduler exists.
			var scheduler = await ReadBody<SchedulerProxy>();
			if (scheduler == null)
			{
				return BadRequest();
			}
			if (Scheduler == null)
			{
				return NotFound();
			}

			// Copies the posted proxy onto the live scheduler instance, not onto a new one.
			scheduler.ToScheduler(Scheduler);

			return Ok();
		}

		[HttpPost("settings")]
		[Helpers.Auth("modify_sequence")]
		public async Task<IActionResult> SetSettings()
		{
			Debug(nameof(SetSettings));

			// Same order as SetSchedulerProxy: body validity first, scheduler presence second.
			var settings = await ReadBody<SchedulerSettings>();
			if (settings == null)
			{
				return BadRequest();
			}
			if (Scheduler == null)
			{
				return NotFound();
			}

			settings.ToSettings(Scheduler);

			return Ok();
		}

		[HttpPost("isCycled")]
		[Helpers.Auth("modify_sequence")]
		public IActionResult SetIsCycled([FromQuery] bool isCycled)
		{
			Debug(nameof(SetIsCycled), isCycled);
			if (Scheduler == null)
			{
				return NotFound();
			}

			Scheduler.IsCycled = isCycled;

			return Ok();
		}
		#endregion

		#region Events

		[HttpGet("plugins")]
		public IActionResult GetPlugins()
		{
			Debug(nameof(GetPlugins));
			// Lists the peripheral plugins as proxies for the client to choose from.
			return Json(PeripheralPluginManager.Instance.Plugins.Select(p => p.ToProxy()).ToArray());
		}

		#region Tasks with Mading

		/// <summary>
		/// Creates count instances of the task plugin named by the body's Id. They are appended
		/// when position is negative and inserted at position otherwise.
		/// </summary>
		[HttpPost("addTypedTask")]
		[Helpers.Auth("modify_sequence")]
		public async Task<IActionResult> AddTypedTask([FromQuery] string eventId, [FromQuery] int count, [FromQuery] int position)
		{
			Debug(nameof(AddTypedTask), eventId, count, position);

			var task = await ReadBody<SchedulerTaskProxy>();
			if (task == null)
			{
				return BadRequest();
			}

			// An unknown event yields a JSON null rather than NotFound.
			var @event = GetEvent(eventId);
			if (@event == null)
			{
				return Json(null);
			}

			// Slots stay null when the plugin is not found, because the loop skips those
			// iterations without filling them.
			var outTasks = new SchedulerTaskProxy[count];
			for (var i = 0; i < count; i++)
			{
				var schedulerTask = TaskPluginManager.Instance[task.Id];
				if (schedulerTask == null)
				{
					continue;
				}

				var newTask = schedulerTask.CreateInstance();
				if (position < 0)
				{
					@event.Tasks.Add(newTask);
				}
				else
				{
					// Every instance is inserted at the same index, so later ones push earlier
					// ones back. With count 2 and position 0, the second instance ends up first in
					// the list, while the returned array keeps creation order.
					@event.Tasks.Insert(position, newTask);
				}
				outTasks[i] = newTask.ToProxy();
			}
			return Json(outTasks);
		}
		#endregion

		#region Typed tasks

		/// <summary>
		/// Works in two modes. With no task ids it creates blank analysis tasks; with ids it clones
		/// existing tasks.
		/// </summary>
		[HttpPost("addTask")]
		[Helpers.Auth("modify_sequence")]
		public async Task<IActionResult> AddTask([FromQuery] string eventId, [FromQuery] int count, [FromQuery] int position)
		{
			var taskIds = await ReadBody<string[]>();
			Debug(nameof(AddTask), eventId, taskIds, count);
			var @event = GetEvent(eventId);
			if (@event == null)
			{
				return Json(null);
			}

			// For a null or empty id list, count fresh AnalysisTasks are created.
			if (taskIds == null || taskIds.Length == 0)
			{
				var addedSchedulerTask = new AnalysisTask[count];
				for (var i = 0; i < count; i++)
				{
					var schedulerTask = SchedulerTaskFactory<AnalysisTask>.CreateTask();
					// Each blank task gets at least one sample info, which later code such as Fill
					// and the single analysis reads as SampleInfos[0].
					if (schedulerTask.SampleInfos.Count < 1)
					{
						schedulerTask.SampleInfos.Add(new AnalysisSampleInfo());
					}
					if (position < 0)
					{
						@event.Tasks.Add(schedulerTask);
					}
					else
					{
						@event.Tasks.Insert(position, schedulerTask);
					}
					addedSchedulerTask[i] = schedulerTask;
				}
				return Json(addedSchedulerTask.Select(t => t.ToProxy()).ToArray());
			}

			// This snapshot is what later tells the cloned tasks apart from those already in the
			// event.
			var existing = @event.Tasks.ToArray();
			var tmpCount = @event.Tasks.Count;

			// Ids are resolved across every event in the scheduler, not just the target one. An
			// unknown id becomes a null entry in the array passed to AddCloned.
			var tasks = taskIds
				.Select(id => Scheduler.Events.SelectMany(e => e.Tasks).FirstOrDefault(t => t.TaskId == id))
				.ToArray();

			// Repeats AddCloned until the event has grown by at least count. If a call adds more
			// than one task, the total can exceed count.
			while (@event.Tasks.Count - tmpCount < count)
			{
				@event.AddCloned(tasks, position);
			}

			// Returns only tasks whose TaskId was not in the snapshot, which are the new ones, in
			// their list order.
			return Json(@event.Tasks
				.Where(t => existing.All(e => e.TaskId != t.TaskId))
				.Select(t => t.ToProxy())
				.ToArray());
		}

		/// <summary>
		/// Ids that match no task in the event are ignored. The SchedulerTask type argument lets
		/// any task type be removed.
		/// </summary>
		[HttpPost("removeTask")]
		[Helpers.Auth("modify_sequence")]
		public async Task<IActionResult> RemoveTask([FromQuery] string eventId)
		{
			var taskIds = await ReadBody<string[]>();
			Debug(nameof(RemoveTask), eventId, taskIds);
			if (taskIds == null)
			{
				return BadRequest();
			}

			var @event = GetEvent(eventId);
			if (@event == null)
			{
				return NotFound();
			}

			foreach (var taskId in taskIds)
			{
				var task = GetTask<SchedulerTask>(@event, taskId);
				if (task != null)
				{
					@event.Tasks.Remove(task);
				}
			}

			return Ok();
		}

		/// <summary>
		/// Works as an upsert keyed by TaskId. A known task is updated from its proxy. Otherwise a
		/// new instance is made from the plugin given by the proxy's Id, appended, and then filled.
		/// Proxies whose plugin is unknown are skipped.
		/// </summary>
		[HttpPost("setTask")]
		[Helpers.Auth("modify_sequence")]
		public async Task<IActionResult> SetTask([FromQuery] string eventId)
		{
			Debug(nameof(SetTask), eventId);
			var tasks = await ReadBody<SchedulerTaskProxy[]>();
			if (tasks == null)
			{
				return BadRequest();
			}

			var @event = GetEvent(eventId);
			if (@event == null)
			{
				return NotFound();
			}

			foreach (var task in tasks)
			{
				var schedulerTask = GetTask<SchedulerTask>(@event, task.TaskId);
				if (schedulerTask == null)
				{
					var factory = TaskPluginManager.Instance[task.Id];
					if (factory == null)
					{
						continue;
					}
					schedulerTask = factory.CreateInstance();
					@event.Tasks.Add(schedulerTask);
				}

				schedulerTask.FromProxy(task);
			}

			return Ok();
		}
		#endregion

		#region Events
		/// <summary>
		/// The new event is appended to the end of the schedule. A JSON null means there is no
		/// scheduler.
		/// </summary>
		[HttpPost("addEvent")]
		[Helpers.Auth("modify_sequence")]
		public IActionResult AddEvent([FromQuery] SchedulerEventType eventType)
		{
			Debug(nameof(AddEvent), eventType);
			if (Scheduler == null)
			{
				return Json(null);
			}
			var schedulerEvent = new SchedulerEvent
			{
				EventType = eventType,
			};
			Scheduler.Events.Add(schedulerEvent);
			return Json(schedulerEvent.ToProxy());
		}

		[HttpPost("removeEvent")]
		[Helpers.Auth("modify_sequence")]
		public IActionResult RemoveEvent([FromQuery] string eventId)
		{
			Debug(nameof(RemoveEvent), eventId);

			var eventForRemove = GetEvent(eventId);
			if (eventForRemove == null)
			{
				return NotFound();
			}

			// An event that is running cannot be removed. The refusal is logged, shown to the user
			// and answered with Conflict.
			if (eventForRemove.Status == SchedulerEventStatus.Processing)
			{
				EventsLogger.Warning(this, new Exception("Попытка удалить выполняющееся событие. Удаление не выполнено!"));
				MessageHelper.ShowMessage("The sequence is processing. Deletion is prohibited.");
				return Conflict();
			}

			// Scheduler is non-null here, since GetEvent found the event through it.
			Scheduler.Events.Remove(eventForRemove);
			return Ok();
		}

		[HttpPost("setEvent")]
		[Helpers.Auth("modify_sequence")]
		public async Task<IActionResult> SetEvent()
		{
			Debug(nameof(SetEvent));
			// The target event is identified by the Id inside the posted proxy, not by a query
			// parameter.
			var @event = await ReadBody<SchedulerEventProxy>();
			if (@event == null)
			{
				return BadRequest();
			}

			var eventToChange = GetEvent(@event.Id);
			if (eventToChange == null)
			{
				return NotFound();
			}

			// As in RemoveEvent, a running event is protected and the request returns Conflict.
			if (eventToChange.Status == SchedulerEventStatus.Processing)
			{
				EventsLogger.Warning(this, new Exception("Попытка изменить выполняющееся событие. Изменения не приняты!"));
				MessageHelper.ShowMessage("The sequence is processing. Changes are prohibited.");
				return Conflict();
			}

			@event.ToEvent(eventToChange, true);
			return Ok();
		}
		#endregion
		#endregion

		#region SampleInfo

		/// <summary>
		/// Adds one new sample info to each listed task that is an AnalysisTask in the event. Ids
		/// that do not resolve are dropped, and the response lists proxies of the added infos only.
		/// </summary>
		[HttpPost("addSampleInfo")]
		[Helpers.Auth("modify_sequence")]
		public async Task<IActionResult> AddSampleInfo([FromQuery] string eventId)
		{
			var taskIds = await ReadBody<string[]>();
			Debug(nameof(AddSampleInfo), eventId, taskIds);

			if (taskIds == null)
			{
				return BadRequest();
			}

			var addedSampleInfos = taskIds
				.Select(taskId => GetTask<AnalysisTask>(eventId, taskId))
				.Where(task => task != null)
				.Select(task =>
				{
					var sampleInfo = new AnalysisSampleInfo();
					task.SampleInfos.Add(sampleInfo);
					return sampleInfo.ToProxy();
				})
				.ToArray();

			return Json(addedSampleInfos);
		}

		[HttpPost("setSampleInfo")]
		[Helpers.Auth("modify_sequence")]
		public async Task<IActionResult> SetSampleInfo([FromQuery] string eventId, [FromQuery] string taskId, [FromQuery] string sampleInfoId)
		{
			Debug(nameof(SetSampleInfo), eventId, taskId, sampleInfoId);
			// Nothing is changed when the body cannot be read, and the response is Ok in every
			// case.
			var sampleInfo = await ReadBody<SampleInfoProxy>();
			if (sampleInfo != null)
			{
				var task = GetTask<AnalysisTask>(eventId, taskId);
				// Null when the task or the sample info id is not found. That value is passed on
				// as it is.
				var analysisSampleInfo = task?.SampleInfos.FirstOrDefault(si => si.Id == sampleInfoId);
				if (sampleInfo != null)
				{
					sampleInfo.ToSampleInfo(analysisSampleInfo);
				}
			}

			return Ok();
		}

		/// <summary>
		/// Body model for removeSampleInfo: which tasks to touch and which sample info ids to
		/// delete from them.
		/// </summary>
		public sealed class RemoveSampleInfoRequest
		{
			public string[] TaskIds { get; set; }
			public string[] SampleInfoIds { get; set; }
		}

		[HttpPost("removeSampleInfo")]
		[Helpers.Auth("modify_sequence")]
		public async Task<IActionResult> RemoveSampleInfo([FromQuery] string eventId)
		{
			var request = await ReadBody<RemoveSampleInfoRequest>();
			Debug(nameof(RemoveSampleInfo), eventId, request?.TaskIds);
			// Both arrays are required. A missing body or either missing list is answered with
			// BadRequest.
			if (request?.TaskIds == null || request.SampleInfoIds == null)
			{
				return BadRequest();
			}

			foreach (var taskId in request.TaskIds)
			{
				var task = GetTask<AnalysisTask>(eventId, taskId);
				// Tasks with fewer than two sample infos are left alone, so a task never loses its
				// last one.
				if (task != null && task.SampleInfos.Count >= 2)
				{
					// Take caps the removal at Count - 1. For example, a task with 3 infos whose 3
					// ids are all listed loses its first two in list order, and the third stays.
					var sampleInfosToRemove = task.SampleInfos.Where(si => request.SampleInfoIds.Contains(si.Id)).Take(task.SampleInfos.Count - 1).ToArray();
					foreach (var sampleInfo in sampleInfosToRemove)
					{
						task.SampleInfos.Remove(sampleInfo);
					}
				}
			}
			// Answers true whatever was removed, including nothing.
			return Json(true);
		}
		#endregion

		#region SingleAndGroupActions

		[HttpGet("groupActionsPlugins")]
		public IActionResult GetGroupActionsPlugins()
		{
			Debug(nameof(GetGroupActionsPlugins));
			// Group and single action plugins are listed separately because group actions belong
			// to an event and single actions to a task.
			return Json(GroupActionsPluginManager.Instance.Plugins.Select(p => p.ToProxy()).ToArray());
		}

		[HttpGet("singleActionsPlugins")]
		public IActionResult GetSingleActionsPlugins()
		{
			Debug(nameof(GetSingleActionsPlugins));
			return Json(SingleActionsPluginManager.Instance.Plugins.Select(p => p.ToProxy()).ToArray());
		}

		[HttpGet("devices")]
		public IActionResult GetDevices()
		{
			Debug(nameof(GetDevices));
			var manager = Manager;

			if (manager == null)
			{
				EventsLogger.Debug(this, "Warning!!! SchedulerManager == null");
			}

			// Devices come from the keys of ConnectedDevices. A missing manager is logged and
			// answered with JSON null.
			return Json(manager?.ConnectedDevices.Select(d => d.Key.ToProxy()).ToArray());
		}

		#region SingleAction

		[HttpGet("singleActionSettings")]
		public IActionResult GetSingleActionSettings([FromQuery] string eventId, [FromQuery] string taskId, [FromQuery] string actionId)
		{
			Debug(nameof(GetSingleActionSettings), eventId, taskId, actionId);

			var task = GetTask<AnalysisTask>(eventId, taskId);
			var action = task?.SingleActions.FirstOrDefault(sa => sa.Id == actionId);
			// The action's settings text is returned as a JSON string value. A failed lookup at
			// any step gives null.
			return Json(action?.SaveToJsonString());
		}

		[HttpPost("singleActionSettings")]
		[Helpers.Auth("modify_sequence")]
		public async Task<IActionResult> SetSingleActionSettings([FromQuery] string eventId, [FromQuery] string taskId, [FromQuery] string actionId)
		{
			Debug(nameof(SetSingleActionSettings), eventId, taskId, actionId);
			// The body must be a JSON string literal holding the settings text. An unmatched
			// event, task or action makes the call do nothing but still answer Ok.
			var value = await ReadBody<string>();

			var task = GetTask<AnalysisTask>(eventId, taskId);
			var action = task?.SingleActions.FirstOrDefault(sa => sa.Id == actionId);
			action?.LoadFromJsonString(value);

			return Ok();
		}
		#endregion

		#region GroupAction

		[HttpGet("groupActionSettings")]
		public IActionResult GetGroupActionSettings([FromQuery] string eventId, [FromQuery] string actionId)
		{
			Debug(nameof(GetGroupActionSettings), eventId, actionId);

			// Group actions are looked up on the event itself, not on a task.
			var action = GetEvent(eventId)?.GroupActions.FirstOrDefault(ga => ga.Id == actionId);
			return Json(action?.SaveToJsonString());
		}

		[HttpPost("groupActionSettings")]
		[Helpers.Auth("modify_sequence")]
		public async Task<IActionResult> SetGroupActionSettings([FromQuery] string eventId, [FromQuery] string actionId)
		{
			Debug(nameof(SetGroupActionSettings), eventId, actionId);
			var value = await ReadBody<string>();

			var action = GetEvent(eventId)?.GroupActions.FirstOrDefault(ga => ga.Id == actionId);
			action?.LoadFromJsonString(value);


			return Ok();
		}
		#endregion

		/// <summary>
		/// groupActionId is used first as the Id of an action already on the event and, failing
		/// that, as the key of the plugin that creates a new one.
		/// </summary>
		[HttpPost("addGroupAction")]
		[Helpers.Auth("modify_sequence")]
		public async Task<IActionResult> AddGroupAction([FromQuery] string eventId, [FromQuery] string groupActionId)
		{
			Debug(nameof(AddGroupAction), eventId, groupActionId);

			var taskIds = await ReadBody<string[]>();
			if (taskIds == null)
			{
				return BadRequest();
			}

			var @event = GetEvent(eventId);
			if (@event == null)
			{
				return NotFound();
			}

			var action = @event.GroupActions.FirstOrDefault(ga => ga.Id == groupActionId);
			if (action == null)
			{
				var factory = GroupActionsPluginManager.Instance[groupActionId];
				if (factory == null)
				{
					return NotFound();
				}
				// The created action is registered on the event once. Tasks then refer to it only
				// by Id.
				@event.GroupActions.Add(action = factory.CreateInstance());
			}

			foreach (var id in taskIds)
			{
				var task = GetTask<AnalysisTask>(@event, id);
				if (task != null)
				{
					// Keeps each task's list free of duplicate references to the same action.
					if (!task.GroupActions.Contains(action.Id))
					{
						task.GroupActions.Add(action.Id);
					}
				}
			}

			return Ok();
		}

		/// <summary>
		/// Unlinks the listed tasks from the group action and removes the action from the event
		/// once no task refers to it.
		/// </summary>
		[HttpPost("removeGroupAction")]
		[Helpers.Auth("modify_sequence")]
		public async Task<IActionResult> RemoveGroupAction([FromQuery] string eventId, [FromQuery] string groupActionId)
		{
			Debug(nameof(RemoveGroupAction), eventId, groupActionId);

			var taskIds = await ReadBody<string[]>();

			if (taskIds == null)
			{
				return BadRequest();
			}

			var @event = GetEvent(eventId);
			var action = @event?.GroupActions.FirstOrDefault(ga => ga.Id == groupActionId);
			if (action == null)
			{
				return NotFound();
			}

			// taskCount starts as the number of tasks that refer to the action and drops by one
			// per task unlinked. For example, with 3 referring tasks and 2 listed the count ends
			// at 1 and the action stays; with all 3 listed it ends at 0 and the action is removed.
			var relatedAction = @event.Tasks.Where(t => t.GroupActions.Contains(groupActionId)).ToList();
			var taskCount = relatedAction.Count;
			foreach (var task in relatedAction.Where(t => taskIds.Contains(t.TaskId)))
			{
				task.GroupActions.Remove(action.Id);
				taskCount--;
			}

			if (taskCount < 1)
			{
				@event.GroupActions.Remove(action);
			}

			return Ok();
		}

		/// <summary>
		/// Each listed analysis task gets its own instance of the single action plugin, unless it
		/// already holds an action whose Id equals singleActionId.
		/// </summary>
		[HttpPost("addSingleAction")]
		[Helpers.Auth("modify_sequence")]
		public async Task<IActionResult> AddSingleAction([FromQuery] string eventId, [FromQuery] string singleActionId)
		{
			Debug(nameof(AddSingleAction), eventId, singleActionId);
			var taskIds = await ReadBody<string[]>();
			if (taskIds == null)
			{
				return BadRequest();
			}

			var singleAction = SingleActionsPluginManager.Instance[singleActionId];
			if (singleAction == null)
			{
				return NotFound();
			}

			// The event is not checked. If it is unknown, every GetTask returns null, nothing is
			// added, and the answer is still Ok.
			var @event = GetEvent(eventId);
			taskIds
				.Select(id => GetTask<AnalysisTask>(@event, id))
				.Where(t => t != null)
				.Where(t => t.SingleActions.All(a => a.Id != singleActionId))
				.ProcessAll(t => t.SingleActions.Add(singleAction.CreateInstance()));
			return Ok();
		}

		[HttpPost("removeSingleAction")]
		[Helpers.Auth("modify_sequence")]
		public async Task<IActionResult> RemoveSingleAction([FromQuery] string eventId, [FromQuery] string singleActionId)
		{
			Debug(nameof(RemoveSingleAction), eventId, singleActionId);
			var taskIds = await ReadBody<string[]>();
			if (taskIds == null)
			{
				return BadRequest();
			}

			var @event = GetEvent(eventId);
			taskIds
				.Select(id => GetTask<AnalysisTask>(@event, id))
				.Where(t => t != null)
				.ProcessAll(t =>
				{
					// ToArray copies the matches first, so the action list is not modified while
					// it is being enumerated.
					t.SingleActions
						.Where(sa => sa.Id == singleActionId)
						.ToArray()
						.ProcessAll(a => t.SingleActions.Remove(a));
				});
			return Ok();
		}
		#endregion

		#region PeripheralDevice Settings

		[HttpGet("peripheralDeviceSettings")]
		public IActionResult GetPeripheralDeviceSettings([FromQuery] string deviceId)
		{
			Debug(nameof(GetPeripheralDeviceSettings), deviceId);

			// Settings come back as the device's own settings text, or null when GetSettingsDevice
			// finds nothing.
			return Json(GetSettingsDevice(deviceId)?.GetSettings());
		}

		[HttpPost("peripheralDeviceSettings")]
		[Helpers.Auth("modify_sequence")]
		public async Task<IActionResult> SetPeripheralDeviceSettings([FromQuery] string deviceId)
		{
			Debug(nameof(SetPeripheralDeviceSettings), deviceId);

			var value = await ReadBody<string>();

			var device = GetSettingsDevice(deviceId);
			device?.SetSettings(value);

			// After new settings are written, analysis tasks that use this device rebuild their
			// plugin stages so they reflect those settings.
			Scheduler?.Events?.SelectMany(e => e.Tasks)
				.OfType<AnalysisTask>()
				.Where(t => t.PeripheralDevice == device)
				.ProcessAll(t => t.FillPluginStages());

			// Replies with the settings as the device reports them after the write.
			return Json(device?.GetSettings());
		}

		[HttpPost("dataToDevice")]
		public async Task<IActionResult> DataToDevice([FromQuery] string deviceId)
		{
			// The body must be a JSON string and is forwarded unchanged to the device.
			var data = await ReadBody<string>();
			GetSettingsDevice(deviceId)?.DataFromUI(data);
			return Ok();
		}

		/// <summary>
		/// Spreads one property across the event's analysis tasks, starting from the source task.
		/// It either copies the source value to all of them or uses the incrementing fill function.
		/// </summary>
		[HttpPost("fill")]
		[Helpers.Auth("modify_sequence")]
		public IActionResult Fill([FromQuery] string eventId, [FromQuery] string taskId, [FromQuery] string propertyName, [FromQuery] bool increment)
		{
			Debug(nameof(Fill), eventId, taskId, propertyName, increment);

			if (string.IsNullOrEmpty(propertyName))
			{
				return BadRequest();
			}

			var @event = GetEvent(eventId);
			if (@event == null)
			{
				return NotFound();
			}

			// Every sample info in the event is flagged as being updated by the GUI for the whole
			// operation. The finally block clears the flag on every exit, including the early
			// NotFound returns.
			var sampleInfos = @event.Tasks.OfType<AnalysisTask>().SelectMany(t => t.SampleInfos).ToArray();

			sampleInfos.ProcessAll(si => si.IsUpdatingByGui = true);
			try
			{
				var task = GetTask<AnalysisTask>(@event, taskId);
				if (task == null)
				{
					return NotFound();
				}

				// Decides once, from the source task, which object on a task owns the property.
				// The same getter is then applied to every target task.
				var objectGetter = GetObjectGetter(task, propertyName);

				var sourceObject = objectGetter(task);
				if (sourceObject == null)
				{
					return NotFound();
				}

				// The property is taken from the source object's runtime type and then used on the
				// targets' objects.
				var property = sourceObject.GetType().GetProperty(propertyName);
				if (!PropertyIsPerfect(property))
				{
					return NotFound();
				}

				// SkipWhile starts at the source task and keeps it. For tasks A, B, C, D with
				// source B, the targets are B, C, D.
				var tasksToFill = @event.Tasks
					.OfType<AnalysisTask>()
					.SkipWhile(t => t.TaskId != taskId)
					.Select(t => objectGetter(t))
					.ToArray();
				// Builds the fill function from the whole target list together with the property's
				// getter and setter. It is then called with each item's index.
				var incrementMethod = AutoFillHelper.GetFillFunction(
					tasksToFill,
					analysisTask => property.GetValue(analysisTask),
					(analysisTask, o) => property.SetValue(analysisTask, o)
					);

				foreach (var analysisTask in tasksToFill.Select((t, i) => new { obj = t, index = i }))
				{
					if (increment)
					{
						incrementMethod(analysisTask.index, analysisTask.obj);
					}
					else
					{
						// In copy mode each target, including the source itself, receives the
						// source object's current value.
						property.SetValue(analysisTask.obj, property.GetValue(sourceObject));
					}
				}
			}
			finally
			{
				sampleInfos.ProcessAll(si => si.IsUpdatingByGui = false);
			}

			return Ok();
		}
		#endregion

		#region TaskSynchronize

		/// <summary>
		/// True only when there are at least two ids and all of them resolve to analysis tasks in
		/// the event. In addition, none of their sync points may already be on a line, all must
		/// share one peripheral plugin and one sync point count, each must use a different
		/// peripheral device, and they must sit next to each other in the event.
		/// </summary>
		[HttpPost("canSynchronize")]
		public async Task<IActionResult> CanSynchronize([FromQuery] string eventId)
		{
			var taskIds = await ReadBody<string[]>();

			var evt = GetEvent(eventId);
			if (evt == null || taskIds == null)
			{
				return Json(false);
			}

			var selectedItems = taskIds.Select(id => GetTask<AnalysisTask>(evt, id)).ToArray();

			if (selectedItems.Length < 2 || selectedItems.Any(t => t == null))
			{
				return Json(false);
			}

			if (selectedItems.SelectMany(sp => sp.SyncPoints).Any(sp => sp.SyncLineId != null))
			{
				return Json(false);
			}

			if (selectedItems.Any(i => i.PeripheralPluginId != selectedItems[0].PeripheralPluginId))
			{
				return Json(false);
			}

			if (selectedItems.Any(i => !(i.SyncPoints.Count == selectedItems[0].SyncPoints.Count)))
			{
				return Json(false);
			}

			// This check also rejects an id listed twice, since the same task then forms a group
			// of two for one device.
			if (selectedItems.GroupBy(i => i.PeripheralDevice).Any(g => g.Count() > 1))
			{
				return Json(false);
			}

			// Contiguity check. Indexes 2, 3 and 4 give 4 - 2 + 1 = 3, which equals the length and
			// passes. Indexes 2 and 4 give 3 against 2 and fail.
			var minIndex = selectedItems.Min(i => evt.Tasks.IndexOf(i));
			var maxIndex = selectedItems.Max(i => evt.Tasks.IndexOf(i));

			return Json(maxIndex - minIndex + 1 == selectedItems.Length);
		}

		[HttpPost("synchronize")]
		[Helpers.Auth("modify_sequence")]
		public async Task<IActionResult> Synchronize([FromQuery] string eventId)
		{
			Debug(nameof(Synchronize), eventId);
			var taskIds = await ReadBody<string[]>();
			if (taskIds == null)
			{
				return Json(false);
			}

			var tasks = taskIds
				.Select(id => GetTask<AnalysisTask>(eventId, id))
				.Where(t => t != null)
				.ToArray();

			if (tasks.Length < 2)
			{
				return Json(false);
			}

			// The event is taken from the first task's parent. The other tasks are assumed to
			// belong to it.
			var evt = tasks[0].GetParent<SchedulerEvent>();
			if (evt == null)
			{
				return Json(false);
			}

			// Stage sync points that share an Id across the tasks form one group, and each group
			// becomes a new sync line.
			var syncpoints = tasks.SelectMany(t => t.SyncPoints.OfType<StageSchedulerSyncPoint>())
				.GroupBy(sp => sp.Id);

			foreach (var syncpoint in syncpoints)
			{
				var line = new SchedulerSyncLine();
				evt.SyncLines.Add(line);
				foreach (var point in syncpoint)
				{
					line.SyncPoints.Add(point);
				}
			}

			// One more line links the last sync point of every task, so the tasks also meet at
			// their ends.
			var other = new SchedulerSyncLine();
			evt.SyncLines.Add(other);

			foreach (var sp in tasks)
			{
				other.SyncPoints.Add(sp.SyncPoints.Last());
			}

			return Json(true);
		}

		[HttpPost("unSynchronize")]
		[Helpers.Auth("modify_sequence")]
		public async Task<IActionResult> UnSynchronize([FromQuery] string eventId)
		{
			Debug(nameof(UnSynchronize), eventId);
			var taskIds = await ReadBody<string[]>();

			if (taskIds == null)
			{
				return Json(false);
			}

			var tasks = taskIds
				.Select(id => GetTask<AnalysisTask>(eventId, id))
				.Where(t => t != null)
				.ToArray();

			var firstItem = tasks.FirstOrDefault();
			var evt = firstItem?.GetParent<SchedulerEvent>();
			if (evt == null)
			{
				return Json(false);
			}

			foreach (var sp in tasks.SelectMany(t => t.SyncPoints))
			{
				// The line is looked up before SyncLineId is cleared, because the cleared id could
				// no longer find it.
				var line = evt.SyncLines.FirstOrDefault(sl => sl.Id == sp.SyncLineId);
				sp.SyncLineId = null;
				if (line != null)
				{
					evt.SyncLines.Remove(line);
				}
			}

			return Json(true);
		}
		#endregion

		#region AdditionalTasks

		[HttpGet("taskPlugins")]
		public IActionResult GetTaskPlugins()
		{
			return Json(TaskPluginManager.Instance.Plugins.Select(p => p.ToProxy()).ToArray());
		}

		/// <summary>
		/// Creates an instance of the named task plugin and appends it to the event. A JSON null
		/// means the plugin or the event was not found.
		/// </summary>
		[HttpPost("addAdditionalTask")]
		[Helpers.Auth("modify_sequence")]
		public IActionResult AddAdditionalTask([FromQuery] string eventId, [FromQuery] string taskPluginId)
		{
			Debug(nameof(AddAdditionalTask), eventId, taskPluginId);
			var pluginTask = TaskPluginManager.Instance[taskPluginId];
			if (pluginTask == null)
			{
				return Json(null);
			}

			var @event = GetEvent(eventId);
			if (@event == null)
			{
				return Json(null);
			}

			var task = pluginTask.CreateInstance();
			@event.Tasks.Add(task);
			return Json(task.ToProxy());
		}
		#endregion

		#region Private methods

		/// <summary>
		/// Every JSON response goes through here so it is written with JsonOptions.
		/// </summary>
		private static JsonResult Json(object value)
		{
			return new JsonResult(value, JsonOptions);
		}

		/// <summary>
		/// Deserializes the request body once, honoring request cancellation. Malformed JSON is
		/// logged and turned into default, which is null for reference types, so callers answer
		/// BadRequest. Other exceptions propagate. A ReadBody&lt;string&gt; needs a JSON string
		/// literal, not raw text.
		/// </summary>
		private async Task<T> ReadBody<T>()
		{
			try
			{
				return await JsonSerializer.DeserializeAsync<T>(Request.Body, JsonOptions, HttpContext.RequestAborted);
			}
			catch (JsonException e)
			{
				EventsLogger.Warning(this, e, "{5B0E2C61-8F1D-4C1A-9E57-3C2D7A4B9F10}");
				return default;
			}
		}

		private static SchedulerEvent GetEvent(string eventId)
		{
			// Null when there is no scheduler or no event with that id.
			return Scheduler?.Events.FirstOrDefault(e => e.Id == eventId);
		}

		/// <summary>
		/// Overload that resolves the event by id first, so a missing event yields null instead of
		/// an exception.
		/// </summary>
		private static T GetTask<T>(string eventId, string taskId) where T : SchedulerTask
		{
			return GetTask<T>(GetEvent(eventId), taskId);
		}

		private static T GetTask<T>(SchedulerEvent schedulerEvent, string taskId) where T : SchedulerTask
		{
			// OfType filters by task type, so a non-analysis task with a matching TaskId is
			// invisible to AnalysisTask lookups.
			return schedulerEvent?.Tasks.OfType<T>().FirstOrDefault(t => t.TaskId == taskId);
		}

		/// <summary>
		/// Searches manager.Devices, not ConnectedDevices. Null comes back either when no device
		/// has the id, which is logged with the available ids, or when the device lacks settings
		/// export, which is not logged.
		/// </summary>
		private static ISettingsExportSupportDevice GetSettingsDevice(string deviceId)
		{
			var manager = Manager;
			if (manager == null)
			{
				EventsLogger.Debug(nameof(SchedulerController), "Warning!!! SchedulerManager == null");
				return null;
			}

			var deviceList = manager.Devices.Select(b => b.Device).ToArray();
			var requestedDevice = deviceList.FirstOrDefault(d => d.Id == deviceId);
			if (requestedDevice == null)
			{
				EventsLogger.Debug(nameof(SchedulerController), $"Device '{deviceId}' not found. Available: {string.Join("; ", deviceList.Select(d => d.Id))}");
				return null;
			}

			return requestedDevice as ISettingsExportSupportDevice;
		}

		/// <summary>
		/// Search order: the task itself, then its first sample info, then that info's Passport,
		/// and finally a recursive search of the peripheral settings. The first object with a
		/// readable and writable property of that name wins.
		/// </summary>
		private static Func<AnalysisTask, object> GetObjectGetter(AnalysisTask task, string propertyName)
		{
			if (PropertyIsPerfect(task.GetType().GetProperty(propertyName)))
			{
				return analysisTask => analysisTask;
			}

			if (PropertyIsPerfect(task.SampleInfos[0].GetType().GetProperty(propertyName)))
			{
				return analysisTask => analysisTask.SampleInfos[0];
			}

			if (PropertyIsPerfect(task.SampleInfos[0].Passport.GetType().GetProperty(propertyName)))
			{
				return analysisTask => analysisTask.SampleInfos[0].Passport;
			}

			return analysisTask => GetTargetObject(analysisTask.PeripheralSettings, propertyName);
		}

		/// <summary>
		/// Depth-first search through class-typed properties other than string, in declaration
		/// order. It returns the first object that has the named property. Levels 0 through 6 are
		/// checked; level 6 checks only its own properties and does not descend further.
		/// </summary>
		private static object GetTargetObject(object source, string propertyName, int level = 0)
		{
			if (source == null)
			{
				return null;
			}

			var sourceType = source.GetType();

			if (PropertyIsPerfect(sourceType.GetProperty(propertyName)))
			{
				return source;
			}

			if (level > 5)
			{
				return null;
			}

			foreach (var property in sourceType.GetProperties().Where(p => p.PropertyType.IsClass && p.PropertyType != typeof(string)))
			{
				var value = property.GetValue(source);
				if (value != null)
				{
					var returnValue = GetTargetObject(value, propertyName, level + 1);
					if (returnValue != null)
					{
						return returnValue;
					}
				}
			}

			return null;
		}

		private static bool PropertyIsPerfect(PropertyInfo property)
		{
			// A property counts only when it can be both read and written, since Fill does both.
			return property != null && property.CanRead && property.CanWrite;
		}

		private static void Debug(string method, params object[] p)
		{
			// Joins the arguments with "; " into one debug line. A null params array is treated as
			// empty.
			EventsLogger.Debug(nameof(SchedulerController), $"Executing {method}, {string.Join("; ", p ?? Array.Empty<object>())}");

		}
		#endregion

		#region Single

		/// <summary>
		/// Logs any exception from the single analysis and rethrows it, so the failure still
		/// reaches the pipeline.
		/// </summary>
		[HttpGet("StartSingleAnalysis")]
		[Helpers.Auth("modify_sequence")]
        public IActionResult StartSingleAnalysis([FromQuery] int vialNumber)
        {
            try
            {
                return RunSingleAnalysis(vialNumber);
            }
            catch (Exception exc)
            {
                EventsLogger.Error(this, exc,
                    "{8AB9BAD6-83BA-411A-8653-5B46599706CB}");
                throw;
            }
        }

        /// <summary>
        /// Steps run in a fixed order. Vial number, scheduler, busy state, device, vial range and
        /// sampler mode are checked before anything changes. Then the method is saved and the event
        /// is built. Query settings are applied, and only after all of that are the other events
        /// removed and the scheduler started.
        /// </summary>
        private Microsoft.AspNetCore.Mvc.IActionResult RunSingleAnalysis(int vialNumber)
        {
            var query = Request.Query;
            EventsLogger.Debug(nameof(SchedulerController),
                $"StartSingleAnalysis: запуск с параметрами {string.Join("; ", query.Select(p => $"{p.Key}={p.Value}"))}");

            // Failures of the environment end as a Problem response (status 500).
            IActionResult Error(string error)
            {
                WarnSingleAnalysis($"не выполнен: {error}");
                return Problem(error);
            }

            // Bad client input ends as BadRequest, with every reason joined by "; ".
            IActionResult InvalidParameters(string[] errors)
            {
                var text = string.Join("; ", errors);
                WarnSingleAnalysis($"не подошли параметры: {text}");
                return BadRequest(text);
            }

            if (vialNumber < 1)
            {
                return InvalidParameters(new[]
                {
                    $"vialNumber={vialNumber}: Vial number must be positive"
                });
            }

            var scheduler = Manager;
            if (scheduler == null)
            {
                return Error("There is no scheduler");
            }

            // A busy scheduler answers Conflict and changes nothing.
            if (scheduler.IsBusy)
            {
                WarnSingleAnalysis($"не выполнен: {"The scheduler is busy"}");
                return Conflict("The scheduler is busy");
            }

            // Only a device reached over a DirectPeripheralChannel qualifies, and both the device
            // (Key) and its plugin (Value) must be present.
            var connectedDevice = scheduler.ConnectedDevices
                .FirstOrDefault(d => d.Key?.Communication?.Channel is DirectPeripheralChannel);
            if (connectedDevice.Key == null || connectedDevice.Value == null)
            {
                return Error("There is no peripheral device connected");
            }

            var directChannel = (DirectPeripheralChannel)connectedDevice.Key.Communication.Channel;
            var pluginId = connectedDevice.Value.Id;

            var vialError = CheckVialNumber(connectedDevice.Key, vialNumber);
            if (vialError != null)
            {
                return InvalidParameters(new[] { $"vialNumber={vialNumber}: {vialError}" });
            }

            // samplerMethod selects a mode by name, case-insensitively. Without it the first mode
            // is used. A device with no modes accepts no samplerMethod at all.
            var samplerModeId = query.TryGetValue("samplerMethod", out var samplerModeIdValue)
                ? samplerModeIdValue.ToString()
                : null;
            var samplerModes = GetSamplerModes(connectedDevice.Key as ISettingsExportSupportDevice);
            JsonObject samplerMode = null;
            if (samplerModes != null)
            {
                var modes = samplerModes.OfType<JsonObject>().ToArray();
                if (modes.Length == 0)
                {
                    return Error("The sampler has no modes");
                }
                samplerMode = string.IsNullOrEmpty(samplerModeId)
                    ? modes[0]
                    : modes.FirstOrDefault(m => string.Equals(
                        GetModeValue(m, ModeNameKeys), samplerModeId, StringComparison.OrdinalIgnoreCase));
                if (samplerMode == null)
                {
                    return InvalidParameters(new[]
                    {
                        $"samplerMethod={samplerModeId}: Sampler method not found"
                    });
                }
            }
            else if (!string.IsNullOrEmpty(samplerModeId))
            {
                return InvalidParameters(new[]
                {
                    $"samplerMethod={samplerModeId}: The sampler does not support modes"
                });
            }

            // The chosen mode's Id, or its MethodId, becomes the mode state. It stays null when
            // the device has no modes.
            var modeState = GetModeValue(samplerMode, ModeIdKeys);

            var aggregator = AggregatorManager.Instance.ActiveAggregator;
            // Analysis time of every start channel is set to 0.01 before the aggregator's method
            // is saved under the fixed name below.
            aggregator.Engine.StartChannels.ProcessAll(sch => sch.AnalysisTime = 0.01);

            const string instrumentMethodName = "Single AS analysis";
            if (!InstrumentMethodStorage.SaveMethod(aggregator, instrumentMethodName))
            {
                return Error("Failed to save the default instrument method");
            }

            var newEvent = new SchedulerEvent
            {
                Name = "DummySamplerEvent",
                EventType = SchedulerEventType.Ready,
                RunOnce = true,
            };
            // The event is added before the task is configured, so each failure below removes it
            // again and leaves the schedule as it was.
            scheduler.Scheduler.Events.Add(newEvent);

            var task = SchedulerTaskFactory<AnalysisTask>.CreateTask();
            newEvent.Tasks.Add(task);
            task.PeripheralConnection = directChannel.Parameters;
            task.PeripheralPluginId = pluginId;
            task.Vials = vialNumber.ToString();
            task.Purpose = AnalysisChromatogramPurpose.Service;
            // Checked after the connection and plugin id are assigned. Null here means no settings
            // object is available for the device.
            if (task.PeripheralSettings == null)
            {
                scheduler.Scheduler.Events.Remove(newEvent);
                return Error("Failed to create the peripheral device for the task");
            }

            if (!string.IsNullOrEmpty(modeState))
            {
                task.PeripheralSettings.ModeState = SetModeStateMethodId(task.PeripheralSettings.ModeState, modeState);
            }

            // The listed keys are handled elsewhere and are not settings. Any other query key must
            // name a writable settings property with a convertible value, or the whole request is
            // rejected.
            var skipped = ApplyPeripheralSettings(task.PeripheralSettings, query,
                "vialNumber", "samplerMethod", "clientId", "program");
            if (skipped.Count > 0)
            {
                scheduler.Scheduler.Events.Remove(newEvent);
                return InvalidParameters(skipped.ToArray());
            }

            // Only after every check has passed are all other events removed, leaving the new
            // run-once event as the whole schedule.
            scheduler.Scheduler.Events
                .Where(e => e != newEvent)
                .ToArray()
                .ProcessAll(e => scheduler.Scheduler.Events.Remove(e));

            // The first sample info takes the saved method's name and then applies that method's
            // values.
            var sampleInfo = task.SampleInfos[0];
            sampleInfo.InstrumentMethod = instrumentMethodName;
            sampleInfo.ApplyInstrumentMethodValues();

            scheduler.Start(true);

            // Reports the mode that was used, with both fields null when the device has no modes.
            return Json(new { modeState, modeName = GetModeValue(samplerMode, ModeNameKeys) });
        }

		[HttpPost("SetDeviceMode")]
		public IActionResult SetDeviceMode([FromBody] string mode)
		{
			var scheduler = Manager;
			if (scheduler == null)
			{
				return Problem("There is no scheduler");
			}

			var connectedDevice = scheduler.ConnectedDevices
				.FirstOrDefault(d => d.Key?.Communication?.Channel is DirectPeripheralChannel);
			if (connectedDevice.Key == null || connectedDevice.Value == null)
			{
				return Problem("There is no peripheral device connected");
			}

			if (connectedDevice.Key is not ISettingsExportSupportDevice device)
			{
				return Problem("Device does not support SetDeviceMode");
			}

			return Ok(device.SetExtraneousMethod(mode));
		}

		[HttpGet("GetDeviceMode")]
		public IActionResult GetDeviceMode(string name)
		{
			var scheduler = Manager;
			if (scheduler == null)
			{
				return Problem("There is no scheduler");
			}

			var connectedDevice = scheduler.ConnectedDevices
				.FirstOrDefault(d => d.Key?.Communication?.Channel is DirectPeripheralChannel);
			if (connectedDevice.Key == null || connectedDevice.Value == null)
			{
				return Problem("There is no peripheral device connected");
			}

			if (connectedDevice.Key is not ISettingsExportSupportDevice device)
			{
				return Problem("Device does not support GetDeviceMode");
			}


			return Ok(device.GetMethodByName(name));
		}

		[HttpGet("GetDeviceModes")]
		public IActionResult GetDeviceModes()
		{
			var scheduler = Manager;
			if (scheduler == null)
			{
				return Problem("There is no scheduler");
			}

			var connectedDevice = scheduler.ConnectedDevices
				.FirstOrDefault(d => d.Key?.Communication?.Channel is DirectPeripheralChannel);
			if (connectedDevice.Key == null || connectedDevice.Value == null)
			{
				return Problem("There is no peripheral device connected");
			}

			// Null modes pass through as the response value.
			var modes = GetSamplerModes(connectedDevice.Key as ISettingsExportSupportDevice);

			return Ok(modes);
		}

		/// <summary>
		/// Returns the Modes collection from the device settings,
		/// or null when the device has no modes (for example, not a sampler).
		/// </summary>
		private static JsonArray GetSamplerModes(ISettingsExportSupportDevice device)
		{
			var settings = device?.GetSettings();
			if (string.IsNullOrEmpty(settings))
			{
				return null;
			}

			// "Modes" may be a plain array or an object whose "$values" holds the array, the
			// wrapper form written when references are preserved.
			var root = JsonNode.Parse(settings) as JsonObject;
			var modes = root?["Modes"];
			return modes as JsonArray ?? (modes as JsonObject)?["$values"] as JsonArray;
		}

		/// <summary>
		/// Value of the first non-empty string property among the keys, or null.
		/// Covers both the Id/Name and the MethodId/MethodName mode formats.
		/// </summary>
		private static string GetModeValue(JsonObject mode, string[] keys)
		{
			if (mode == null)
			{
				return null;
			}

			// Only string values count. A numeric or empty value falls through to the next key, so
			// {"Id":"","MethodId":"M1"} gives "M1".
			foreach (var key in keys)
			{
				if (mode[key] is JsonValue value
					&& value.TryGetValue<string>(out var text)
					&& !string.IsNullOrEmpty(text))
				{
					return text;
				}
			}

			return null;
		}

		private static string CheckVialNumber(IPeripheralDevice device, int vialNumber)
		{
			// A device that reports its own range is checked against it inclusively, and that
			// result is final.
			var vialRange = (device as IPeripheralVialCheckerDevice)?.GetVialRange();
			if (vialRange != null)
			{
				if (vialNumber >= vialRange.Min && vialNumber <= vialRange.Max)
				{
					return null;
				}
				return $"Vial number must be from {vialRange.Min} to {vialRange.Max}";
			}

			// Otherwise the bounds are read by reflection from Config, or from
			// LasModel.Configuration when Config is absent. Missing bounds accept any vial.
			var configuration = GetMember(device, "Config") ?? GetMember(GetMember(device, "LasModel"), "Configuration");
			var minVialNumber = GetMember(configuration, "MinVialNumber");
			var maxVialNumber = GetMember(configuration, "MaxVialNumber");
			if (minVialNumber == null || maxVialNumber == null)
			{
				return null;
			}

			if (GetMember(configuration, "IsInvalid") is true)
			{
				return "The sampler configuration is not loaded";
			}
			var minInt = Convert.ToInt32(minVialNumber);
			var maxInt = Convert.ToInt32(maxVialNumber);
			// A vial loader lifts the upper bound. With min 1 and max 60, vial 61 is rejected
			// without a loader and accepted with one; vial 0 never reaches here.
			var hasVialLoader = GetMember(configuration, "VialLoader") is true;
			if (vialNumber < minInt || !hasVialLoader && vialNumber > maxInt)
			{
				return $"Vial number must be from {minInt} to {maxInt}";
			}

			return null;
		}

		/// <summary>
		/// Walks from the runtime type up through its base types, looking only at members declared
		/// on each level. A member redeclared lower down is therefore found first. At each level a
		/// property is tried before a field, and indexers are skipped.
		/// </summary>
		private static object GetMember(object source, string name)
		{
			if (source == null)
			{
				return null;
			}

			for (var current = source.GetType(); current != null; current = current.BaseType)
			{
				var property = current.GetProperty(name, BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance);
				if (property != null && property.GetIndexParameters().Length == 0)
				{
					return property.GetValue(source);
				}

				var field = current.GetField(name, BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance);
				if (field != null)
				{
					return field.GetValue(source);
				}
			}

			return null;
		}

		/// <summary>
		/// Writes query parameters into the scheduler peripheral settings
		/// and returns the descriptions of the parameters that could not be applied.
		/// </summary>
		private static List<string> ApplyPeripheralSettings(IPeripheralSettings settings, IQueryCollection query, params string[] skipKeys)
		{
			// A key given several times uses its last value, so ?X=1&X=2 applies "2". Skip keys
			// match case-insensitively. Only setter failures of the TargetInvocationException kind
			// are caught and reported.
			var skipped = new List<string>();
			foreach (var parameter in query)
			{
				if (skipKeys.Contains(parameter.Key, StringComparer.OrdinalIgnoreCase))
				{
					continue;
				}

				var property = FindWritableProperty(settings.GetType(), parameter.Key);
				if (property == null)
				{
					skipped.Add($"{parameter.Key}={parameter.Value}: Peripheral setting not found or read-only");
					continue;
				}

				if (!TryConvertQueryValue(parameter.Value.LastOrDefault(), property.PropertyType, out var value))
				{
					skipped.Add($"{parameter.Key}={parameter.Value}: Value is not valid for peripheral setting '{property.Name}' ({property.PropertyType.Name})");
					continue;
				}

				try
				{
					property.SetValue(settings, value);
				}
				catch (TargetInvocationException e)
				{
					skipped.Add($"{parameter.Key}={parameter.Value}: Failed to set peripheral setting '{property.Name}': {e.InnerException?.Message ?? e.Message}");
				}
			}
			return skipped;
		}

		private static PropertyInfo FindWritableProperty(Type type, string name)
		{
			// Matching is case-insensitive and starts at the most derived type. Because
			// GetSetMethod returns only a public setter, properties with a private setter are
			// treated as read-only.
			for (var current = type; current != null; current = current.BaseType)
			{
				var property = current
					.GetProperties(BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance)
					.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
				if (property != null && property.GetIndexParameters().Length == 0 && property.GetSetMethod() != null)
				{
					return property;
				}
			}
			return null;
		}

		/// <summary>
		/// Strings always convert, with null becoming empty. An empty value is accepted as null for
		/// reference and Nullable types and rejected for plain value types. Everything else goes
		/// through the type's TypeDescriptor converter with the invariant culture, so "1.5" parses
		/// as a double whatever the server culture, while "abc" for an int returns false.
		/// </summary>
		private static bool TryConvertQueryValue(string text, Type type, out object value)
		{
			value = null;

			if (type == typeof(string))
			{
				value = text ?? string.Empty;
				return true;
			}

			var underlying = Nullable.GetUnderlyingType(type);
			if (string.IsNullOrEmpty(text))
			{
				return !type.IsValueType || underlying != null;
			}

			var converter = TypeDescriptor.GetConverter(underlying ?? type);
			if (!converter.CanConvertFrom(typeof(string)))
			{
				return false;
			}

			try
			{
				value = converter.ConvertFromInvariantString(text);
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		private static string SetModeStateMethodId(string modeState, string methodId)
		{
			// Two mode state formats are handled. A JSON object gets its "Mode" property set, and
			// text that fails to parse falls through to the pipe form.
			if (modeState?.TrimStart().StartsWith("{") == true)
			{
				try
				{
					if (JsonNode.Parse(modeState) is JsonObject node)
					{
						node["Mode"] = methodId;
						return node.ToJsonString();
					}
				}
				catch (JsonException)
				{
				}
			}

			// In the pipe form only the first segment is replaced. "A|B|C" with "M1" gives
			// "M1|B|C", and a null state gives "M1".
			var parts = (modeState ?? string.Empty).Split('|');
			parts[0] = methodId;
			return string.Join("|", parts);
		}
		#endregion
		#region Single analysis log
    /// <summary>
    /// Every single-analysis warning carries the same prefix so these entries can be found together
    /// in the log.
    /// </summary>
    internal static void WarnSingleAnalysis(string text) => EventsLogger.Warning(
nameof(SchedulerController), "StartSingleAnalysis: " + text);

#endregion
    }
}
