/*
 * A request naming the item to rename by Id, with its new Title and Type.
 */
using System;
using Unibase.Platform.Data;

namespace Collaboration.BelteVio.Requests
{
    public class Rename : BaseRequest
    {
        public long Id { get; set; }
        public string Title { get; set; }
        public string Type { get; set; }
    }
}
