/*
 * Shows the latest topics of an external forum inside the manager's page layout. A plain request
 * renders the template, the table styles, a loading image and a script that calls this same
 * handler with Ajax set. The script then puts whatever comes back into the content div. The Ajax
 * request downloads the forum's latest.json, maps it onto the serializable classes below, and
 * writes a topic table with poster avatars, post counts and view counts. Any failure in that step
 * becomes a 400 response holding an error box, which the script shows in place of the table.
 */
using HttpFramework;
using Manager.Globalization;
using ManagerServer.Extensions;
using System;
using System.Linq;
using System.Net;

namespace ManagerServer.HttpHandlers.Forum
{
    /// <summary>
    /// The lower-case field names mirror the keys of the forum's latest.json so the deserializer
    /// can fill them.
    /// </summary>
    [Serializable]
    public class Content
    {
        public User[] users;
        public TopicList topic_list;
    }

    [Serializable]
    public class TopicList
    {
        public Topic[] topics;
    }

    [Serializable]
    public class User
    {
        public int id;
        public string username;
        /// <summary>
        /// Avatar path or URL with a "{size}" placeholder that the table replaces with 25.
        /// </summary>
        public string avatar_template;
    }

    [Serializable]
    public class Topic
    {
        public string title;
        public int posts_count;
        public int views;
        public int id;
        public string slug;
        public Poster[] posters;
    }

    [Serializable]
    public class Poster
    {
        /// <summary>
        /// Must match the id of an entry in Content.users, or the lookup in the table throws.
        /// </summary>
        public int user_id;
        public string description;
    }

    internal sealed class Forum : HtmlResource
    {
        /// <summary>
        /// Set through the script's request URL: false renders the page shell, true renders only
        /// the table fragment.
        /// </summary>
        public bool Ajax;

        /// <summary>
        /// WebClient has no timeout setting of its own, so the request it creates is given one
        /// here.
        /// </summary>
        private class WebClientWithTimeout : WebClient
        {
            protected override WebRequest GetWebRequest(Uri uri)
            {
                var request = base.GetWebRequest(uri);
                // Timeout is in milliseconds, so a stalled forum fails after 5 seconds and reaches
                // the catch block.
                request.Timeout = 5000;
                return request;
            }
        }

        public override void Get()
        {
            if (!Ajax)
            {
                using (new Template(this, "Forum"))
                {
                    using (Style())
                    {
                        Write("#topic-list { width: 100%; border: 1px solid #ccc; border-collapse: separate; margin-left: auto; margin-right: auto; max-width: 1110px; }");
                        Write("#topic-list th { background-color: #F6F6F6; box-shadow: 0 1px 0 #FFFFFF inset; color: #534D4B; font-size: 13px; font-weight: bold; }");
                        Write("#topic-list th:last-of-type, #topic-list td:last-of-type { padding-right: 10px; }");
                        Write("#topic-list th, #topic-list td { line-height: 1.25; padding: 7px 5px; text-align: left; vertical-align: middle; }");
                        Write("#topic-list tbody tr { background-color: #FFFFFF; }");
                        Write("#topic-list tbody tr:nth-child(2n) { background-color: #FAFAFA; }");
                    }

                    using (Div(id: "content"))
                    using (Div(style: "text-align: center"))
                        Img("resources/ajax-loader.gif");

                    Script("resources/jquery/jquery-1-8-2-min.js");

                    // The success and error handlers both write the response text, so the 400
                    // error box also replaces the loader.
                    using (Script())
                        Write("\n$(function(){\n    $.ajax({\n\t\t\turl: '" + new Forum { Ajax = true }.ToUrl() +
                            "',\n\t\t\ttype: 'get',\n\t\t\tsuccess: function(response, textStatus, jqXHR){\n                $('#content').html(jqXHR.responseText);\n\t\t\t},\n\t\t\terror: function(jqXHR, textStatus, errorThrown){\n\t\t\t\t$('#content').html(jqXHR.responseText);\n\t\t\t}\n\t\t});\n});\n");
                }
            }
            else
            {
                try
                {
                    var wc = new WebClientWithTimeout();

                    // Forum is the configured base URL. The JSON address, every link and relative
                    // avatar paths are built by appending to it.
                    var forum = ((ManagerServer.HttpApplication)Application).Forum;

                    var content = fastJSON.JSON.ToObject<Content>(wc.DownloadString(forum + "/latest.json"));

                    // ToDictionary throws on duplicate ids, and like any other exception here that
                    // ends in the error box.
                    var users = content.users.ToDictionary(x => x.id);

                    using (Table(@class: "topic-list"))
                    {
                        using (THead())
                        {
                            using (Tr())
                            {
                                using (Th(style: "padding-left: 10px"))
                                    Write(Strings.Topic);

                                using (Th(style: "padding-left: 10px"))
                                    Write(Strings.Users);

                                using (Th(style: "text-align: center"))
                                    Write(Strings.Posts);

                                using (Th(style: "text-align: center"))
                                    Write(Strings.Views);
                            }
                        }

                        using (TBody())
                        {
                            foreach (var topic in content.topic_list.topics)
                            {
                                using (Tr())
                                {
                                    using (Td(style: "padding-left: 10px"))
                                    using (A(forum + "/t/" + topic.slug + "/" + topic.id, target: "_blank"))
                                        Write(topic.title);

                                    using (Td(style: "padding-left: 10px"))
                                        foreach (var poster in topic.posters)
                                        {
                                            // A poster whose user_id is missing from users throws
                                            // KeyNotFoundException and aborts the whole table.
                                            var user = users[poster.user_id];

                                            var url = user.avatar_template.Replace("{size}", "25");

                                            if (!url.StartsWith("https://"))
                                                url = forum + url;

                                            using (A(forum + "/users/" + user.username, target: "_blank", title: user.username + " - " + poster.description))
                                                Img(url, style: "margin-left: 2px; width: 25px; height: 25px");
                                        }

                                    using (Td(style: "text-align: center; color: #808080; font-weight: bold"))
                                        Write(topic.posts_count.ToString());

                                    using (Td(style: "text-align: center; color: #808080"))
                                        Write(topic.views.ToString());
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // 400 marks the fragment as failed for the script's error handler, which still
                    // displays it.
                    Response.StatusCode = 400;

                    using (Div(null, "well", style: "padding: 0 50px; max-width: 600px; margin: 0 auto; line-height: 200%; text-align: center; color: #333; background-color: #fcfcfc; padding: 20px 50px"))
                    {
                        using (Div(style: "font-size: 16px; font-weight: bold"))
                            Write(Strings.Error);

                        using (Div(style: "font-size: 14px"))
                            Write(ex.Message);
                    }
                }
            }
        }
    }
}
