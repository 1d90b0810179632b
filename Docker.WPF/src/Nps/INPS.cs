/*
 * A single call that shows the NPS survey when needed.
 */
using Docker.Core.di;

namespace Docker.WPF.Nps
{
    [ImplementedBy(typeof(NPS))]
    public interface INPS
    {
        void ShowNpsSurveyIfNecessary();
    }
}
