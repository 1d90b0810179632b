/*
 * Starts update checks or runs a single one, each with callbacks for an update starting and for up
 * to date.
 */
using Docker.Core.di;
using System;

namespace Docker.WPF.Update
{
    [ImplementedBy(typeof(UpdateCheckTimer))]
    public interface IUpdateCheckTimer
    {
        void Start(Action startingUpdate, Action upToDate);
        void CheckOnce(Action startingUpdate, Action upToDate);
    }
}
