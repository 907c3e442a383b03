/*
 * Maps the "/unidochub" path to UniDocHub through a single HubPattern, the only route this
 * provider returns.
 */
using Collaboration.DocumentManager.Hubs;
using Unibase.Dependency;
using Unibase.Platform.Communications.Core;
using System.Collections.Generic;

namespace Collaboration.DocumentManager.Hubs
{
    public class UniDocHubProvider : IHubProvider
    {
        public List<HubPattern> Map()
        {
            List<HubPattern> patterns = new List<HubPattern>();
            patterns.Add(new HubPattern() {
                Pattern = "/unidochub",
                Hub = typeof(UniDocHub)
            });
            return patterns;
        }
    }
}
