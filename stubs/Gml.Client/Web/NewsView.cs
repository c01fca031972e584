// Stand-in for the Gml.Web.Api DTO library: a news item as the server sends it.
using System;
using Gml.Web.Api.Domains.News;

namespace Gml.Web.Api.Domains.News
{
    public interface INews
    {
        string Title { get; }
        string Content { get; }
        DateTime Date { get; }
        string Url { get; }
    }
}

namespace Gml.Web.Api.Dto.Web
{
    public class NewsView : INews
    {
        public string Title { get; set; } = string.Empty;
        public string Content { get; set; } = string.Empty;
        public DateTime Date { get; set; }
        public string Url { get; set; } = string.Empty;
    }
}
