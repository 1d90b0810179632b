/*
 * Saves and reads a user id, and records the last survey date, read back as a nullable
 * DateTimeOffset.
 */
using System;
using Docker.Core.di;

namespace Docker.WPF.Nps
{
    [ImplementedBy(typeof(NpsStore))]
    public interface INpsStore
    {
        void SaveUserId(string userId);
        string ReadUserId();
        void SaveLastSurveyDate();
        Nullable<DateTimeOffset> GetLastSurveyDate();
    }
}
