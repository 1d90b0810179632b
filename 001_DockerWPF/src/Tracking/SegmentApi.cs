using System;
using System.Collections.Generic;

namespace Docker.WPF.Tracking
{
    public class SegmentApi : IAnalytics
    {
        public void Track(AnalyticEvents analyticEvent, IDictionary<string, object> additionalProperties = null) => throw new NotImplementedException();
        public void Identify(IDictionary<IdentityKey, object> additionalTraits = null) => throw new NotImplementedException();
    }
}
