/*
 * A user incident's description and sent time, with the time's format set by
 * MicrosoftDateFormatAttribute.
 */
using WeltaTix.Converters;
using System;

namespace WeltaTix.Models
{
    public class UserIncident
    {
        public string Description { get; set; }

        [MicrosoftDateFormatAttribute]
        public DateTime Sent { get; set; }
    }
}
