/*
 * Tracks analytics events with optional extra properties, and identifies the user with optional
 * traits keyed by IdentityKey.
 */
using System.Collections.Generic;
using Docker.Core.di;

namespace Docker.WPF.Tracking
{
    [ImplementedBy(typeof(SegmentApi))]
    public interface IAnalytics
    {
        void Track(AnalyticEvents analyticEvent, IDictionary<string, object> additionalProperties = null);
        void Identify(IDictionary<IdentityKey, object> additionalTraits = null);
    }
}
