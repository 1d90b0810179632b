/*
 * Reports each change to an experimental feature's active state to analytics by sending two
 * events, each picked by IsActive and tagged with the feature's name.
 */
using System.Collections.Generic;
using Docker.Core;
using Docker.WPF.Tracking;

namespace Docker.WPF
{
	public class FeatureEnabledCallback : INewlyActivatedFeatureCallback
	{
		private readonly IAnalytics _analytics;

		public FeatureEnabledCallback(IAnalytics analytics)
		{
			_analytics = analytics;
		}

		public void OnFeatureActivatedStateChanged(ExperimentalFeature feature)
		{
			_analytics.Track(feature.IsActive ? AnalyticEvents.ExperimentalFeatureOn : AnalyticEvents.ExperimentalFeatureOff, new Dictionary<string, object>
			{
				{"name", feature.Name}
			});

			// Both events are tracked unconditionally on every change, so each state change always
			// produces two analytics calls.
			_analytics.Track(feature.IsActive ? AnalyticEvents.NotAskedForFeedbackExperimentalFeatureOn : AnalyticEvents.NotAskedForFeedbackExperimentalFeatureOff, new Dictionary<string, object>
			{
				{"name", feature.Name}
			});
		}
	}
}
