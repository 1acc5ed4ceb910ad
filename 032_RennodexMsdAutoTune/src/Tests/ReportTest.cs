/*
 * Builds the final test report from a template after the other tests have run. DefaultQueueItems
 * yields the standard test sequence and then a ReportTest that holds those same instances, so the
 * report reads their results. Run repeats the template's marked section for each test, filling in
 * its name and pass/fail text. It then stamps the serial number and time, saves the file and
 * notifies the web view.
 */
using System.ComponentModel;
using Rennodex.Msd.AutoTune.Properties;


namespace Rennodex.Msd.AutoTune.Tests
{
	public class ReportTest : QueueItem
	{
		private string _result;


		public override string Name => Resources.ReportTest;

		public string Result
		{
			get => _result;
			private set => SetProperty(ref _result, value);
		}

		public static IEnumerable<QueueItem> DefaultQueueItems
		{
			get
			{
				var queueItems = new QueueItem[]
				{
					new PowerSupplyTest(),
					new LensTest(),
					new CathodeTest(),
					new DetectorTest(),
					new RodTest(),
					new LeakTest(),
					new FreqTest(),
					new GainTest(),
					new SystemTest(),
				};

				// Each enumeration of this property creates fresh instances; the final ReportTest
				// sees only the instances yielded in the same pass.
				foreach (QueueItem queueItem in queueItems)
					yield return queueItem;

				yield return new ReportTest { QueueItems = queueItems };
			}
		}

		public IEnumerable<QueueItem> QueueItems { get; set; }

		[Localizable(false)]
		private static string GetResult(IEnumerable<string> errors)
		{
			// No errors give the passed text. Nulls count as failures but add no list: two nulls
			// give just the failed text, while names A and B give the failed text, a colon, then
			// lines "- A" and "- B".
			string result = errors.Any() ? Resources.ReportTest_Failed : Resources.ReportTest_Passed;
			if (!errors.Any(v => v != null))
				return result;

			return result + ":\n- " + string.Join("\n- ", errors);
		}

		/// <summary>
		/// Returns the test's name for "Test" and its pass/fail text for "Result"; any other
		/// fragment, or an unknown test type, gives an empty string.
		/// </summary>
		private static string OnReplaceTestFragments(string fragmentId, QueueItem item)
		{
			const string test = "Test";
			const string result = "Result";
			switch (fragmentId)
			{
				case test:
					return item.Name;
				case result:
					switch (item)
					{
						case PowerSupplyTest powerSupplyTest:
							return GetResult(powerSupplyTest.Result
								.Where(v => !v.IsValueInRange || !v.IsMinMaxInRange)
								.Select(v => v.Name));
						case LensTest lensTest:
							return GetResult(lensTest.Result
								.Where(v => !v.IsInRange)
								.Select(v => v.Channel.ToString()));
						case CathodeTest cathodeTest:
							return GetResult(cathodeTest.Result
								.Where(v => !v.IsValid)
								.Select(v => v.Name));
						case DetectorTest detectorTest:
							return GetResult(detectorTest.Result
								.Where(v => !v.IsValid)
								.Select(v => v.Name));
						case RodTest rodTest:
							return GetResult(rodTest.Result
								.Where(v => !v.IsValid)
								.Select(v => v.Name));
						case LeakTest leakTest:
							string str = GetResult(leakTest.Result
								.Where(v => !v.IsValid)
								.Select(_ => (string)null));
							// Leak failures list no names. When a row's name contains the test's
							// name, its measured value is appended with one decimal, e.g. ":
							// 2.5%".
							var leakTestItem = leakTest.Result.FirstOrDefault(v => v.Name.Contains(item.Name));
							if (leakTestItem != null)
								str += $": {leakTestItem.Cell.Value:f1}%";
							return str;
						case FreqTest freqTest:
							return GetResult(freqTest.Result
								.Where(v => !v.IsValid)
								.Select(_ => (string)null));
						case GainTest gainTest:
							return GetResult(gainTest.Result
								.Where(v => !v.IsValid)
								.Select(_ => (string)null));
						case SystemTest systemTest:
							return GetResult(systemTest.Result
								.Where(v => !v.IsValid)
								.Select(v => v.Name));
						default:
							return string.Empty;
					}
			}
			return string.Empty;
		}
	
		/// <summary>
		/// Fills the test report template: the part between the Test markers is repeated for each test before
		/// this one, its {Test} and {Result} fragments filled; the report is saved and shown.
		/// </summary>
		protected override bool Run(QueueState state, Action checkCancellation)
		{
			const string begin = "<!--Test-->";
			const string end = "<!--/Test-->";
			var template = ReportStorage.TestTemplateContents;
			var first = template.IndexOf(begin, StringComparison.Ordinal);
			var last = template.IndexOf(end, StringComparison.Ordinal);
			var items = (QueueItems ?? Enumerable.Empty<QueueItem>()).ToArray();
			string report;
			// A missing start marker, or an end marker that is missing or placed before the start,
			// leaves the template unchanged with no per-test rows.
			if (first < 0 || last < first)
			{
				report = template;
			}
			else
			{
				// Example: "A<!--Test-->[{Test}]<!--/Test-->B" with two tests yields
				// "A[name1][name2]B"; the markers themselves are dropped.
				var fragment = template.Substring(first + begin.Length, last - first - begin.Length);
				var rows = items.Select(item => fragment
					.Replace("{Test}", OnReplaceTestFragments("Test", item))
					.Replace("{Result}", OnReplaceTestFragments("Result", item)));
				report = template.Substring(0, first) + string.Concat(rows) + template.Substring(last + end.Length);
			}
			var serial = state.Msd.Connection.Identify.SerialId;
			report = report.Replace("{SerialId}", serial).Replace("{Time}", DateTime.Now.ToString("g"));
			var path = ReportStorage.GenerateReportPath(serial, ReportStorage.Test);
			File.WriteAllText(path, report);
			Result = report;
			state.Msd.WebEvent.ReportGenerated(path, serial, Communication.Helpers.Timestamp.Create(DateTime.Now));
			// Passes when every listed test has executed; their own pass/fail results do not
			// decide this one's result.
			return items.All(item => item.IsExecuted);
		}
	}
}
