/*
 * Builds the HTML pieces of a page for a web view and returns them as a WebContent with separate
 * header, guideline body, search script and footer parts. GetContentForDisclaimer wraps supplied
 * HTML in a viewport head. GetContentForApp picks the header and body layout by app name from a
 * list of PackageRow items. It adds a shared footer script that rewrites data-* links and image
 * sources, highlights the search term and replaces images that fail to load. Both methods pass the
 * body through StripUnwantedHtml so document-level tags in stored content are not nested inside
 * the generated head and body.
 */
using CombinedApp.ApiClient;
using CombinedApp.Models;
using CombinedApp.Resources;
using Microsoft.AppCenter.Crashes;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace CombinedApp.Helpers
{
#pragma warning disable CS0618 // Type or member is obsolete
    /// <summary>
    /// Holds no state: each call builds and returns a new WebContent, so results from separate
    /// calls never share data.
    /// </summary>
    public static class ContentHelper
    {
        // Disclaimer
        public static WebContent GetContentForDisclaimer(string htmlIn)
        {
            // GuidelineContent must be set before StripUnwantedHtml runs, because that method
            // calls Replace on it; a null htmlIn therefore ends in a NullReferenceException there.
            var obj = new WebContent
            {
                GuidelineContent = htmlIn
            };

            // Stripping runs before the header and footer are assigned, so only the incoming body
            // loses its html, head and body tags; the <head> and <body> written next are kept.
            StripUnwantedHtml(obj);

            // The header opens head and body and the footer below only closes body; no html
            // element or scripts are added for the disclaimer.
            obj.HeaderContent =
                @"<head>
                    <meta name=""viewport"" content=""width=device-width, initial-scale=1.0, maximum-scale=4.0, user-scalable=yes"" />
                </head>
                <body>";

            obj.FooterContent = @"</body>";

            return obj;
        }

        /// <summary>
        /// Produces a full page for RX or MG content. shortCode selects the UserImages subfolder
        /// used for images marked with data-appsrc. An empty or null searchTerm turns off
        /// highlighting. Any other app name is reported to App Center and then raises
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static WebContent GetContentForApp(List<PackageRow> contentItems, PackageRow parentItem, AppName appName, string shortCode, string searchTerm = "")
        {
            // JavaScriptStringEncode escapes quotes and backslashes, so the term stays inside the
            // JS string literal. The footer escapes the term's regular expression characters, so
            // it is matched as literal text, case-insensitively.
            var obj = new WebContent();

            // Put the content together from the various sources
            obj.SearchContent = string.IsNullOrEmpty(searchTerm) ? "<script> var searchTerm = null;</script>" : $"<script> var searchTerm =\"{System.Web.HttpUtility.JavaScriptStringEncode(searchTerm)}\";</script>";

            obj.FooterContent = @"<script>
                                                       
                            jQuery.fn.highlight = function (str, className) {
		                        var regex = new RegExp(str.replace(/[.*+?^${}()|[\]\\]/g, ""\\$&""), ""gi"");
		                        return this.each(function () {
		                            $(this).contents().filter(function() {
		                                return this.nodeType == 3 && this.nodeValue.search(regex) >= 0;
		                            }).replaceWith(function() {
		                                return (this.nodeValue || """").replace(regex, function(match) {
		                                    return ""<span class=\"""" + className + ""\"">"" + match + ""</span>"";
		                                });
		                            });
		                        });
		                    };
                            
                            function loadOnlineImages() {
                                    
                                $(""img"").each(function(){
                                    console.log(""function called"");
                                    var img = $(this);
                                    var image = new Image();
                                    image.src = $(img).attr(""src"");

                                    if (image.naturalWidth == 0 || image.readyState == 'uninitialized')
                                    {
                                        $(img).attr(""src"", $(this).attr(""data-src"")).css({
                                            height: $(img).css(""height""),
                                            width: $(img).css(""width""),
                                        });
                                    }
                                });
                                $("".imageBtn"").remove();
                            };
                            
                            $(document).ready(function() {

                                $(""img[data-appsrc]"").each(function(e) {
                                $(this).attr('src','UserImages/" + shortCode + @"' + '/'+$(this).attr('data-appsrc'));
                                });
                                $(""a[data-objid]"").each(function(e) {
                                    $(this).attr('href','gl://'+$(this).attr('data-objid')+'.html');
                                });
                                $(""a[data-href]"").each(function(e) {
                                    $(this).attr('href',$(this).attr('data-href'));
                                });
                                $(""a[data-drug-href]"").each(function(e) {
                                    $(this).attr('href','dl://'+$(this).attr('data-drug-href')+'.html');
                                });
                                if (searchTerm != null)
                                {
                                    $("" * "").highlight(searchTerm, 'searchHighlight');

                                    var $scrollTo = $('.searchHighlight');
                                    if ($scrollTo.length) window.scroll({
                                    top: $scrollTo.offset().top,
                                        left: 0,
                                        behavior: 'smooth'
                                    });
                                }
                                
                                setTimeout(function() {                               
                                    $(""img"").each(function(){
                                        var img = $(this);
                                        var image = new Image();
                                        image.src = $(img).attr(""src"");
                                        var no_image = ""img/no_image.png"";
                                       

                                        if (image.naturalWidth == 0 || image.readyState == 'uninitialized')
                                        {
                                            var fileName = image.src.split('/').pop();
                                            var missingText = ""Missing Image: ""+fileName;
                                            
                                            $(this).after(""<div><button class='imageBtn'>" + AppResources.ClickMissingImage +@"</button></div>"");
                                            $(img).attr(""src"", no_image).attr(""alt"", missingText);
                                        }
                                    });
                                    $("".imageBtn"").each(function(){
                                        $(this).on('click', loadOnlineImages);
                                    });
                                }, 1000);
                            });
                         </script>
                        </body>";

            // The app name selects only the header and the body layout. The footer above is
            // shared, and MG just prepends a closing div to it.
            switch (appName)
            {
                case AppName.RX:
                    // Reads the FontelloFontFamily resource as OnPlatform<string> and takes the
                    // value of the first entry whose Platform list contains the current runtime
                    // platform. FirstOrDefault with ?. yields null when no entry matches.
                    var r = (OnPlatform<string>)Application.Current.Resources["FontelloFontFamily"];
                    var platformValue = r.Platforms.FirstOrDefault(a => a.Platform.Contains(Device.RuntimePlatform))?.Value;

                    // The accordion-toggle :after rules show one glyph for expanded panels and
                    // another for panels carrying the collapsed class, which
                    // FormatGuidelineContent sets from IsOpen. The fontello font is loaded from
                    // the global folder next to the page.
                    obj.HeaderContent = @"<head>
                                                <meta name=""viewport"" content=""width=device-width, initial-scale=1.0, maximum-scale=4.0, user-scalable=yes"" />
                                                <title>Item View</title>
                                                <script src=""bootstrap/js/jquery-2.1.1.min.js""></script>
                                                <script src=""bootstrap/js/bootstrap.js""></script>
                                                <link rel=""stylesheet"" type=""text/css"" href=""bootstrap/css/bootstrap.css""></link>
                                                <link rel=""stylesheet"" type=""text/css"" href=""bootstrap/css/bootstrap-responsive.css""></link> 
                                                <link rel=""stylesheet"" type=""text/css"" href=""bootstrap/css/customSite.css""></link>
                                                <style>.searchHighlight{color:#d14;background-color:#faf2cc;font-weight:700}</style>
                                                <style>
                                                    @font-face {
                                                        font-family: 'fontello';
                                                        src: url('global/fontello.ttf')
                                                    }
                                                    .accordion-toggle:after{font-family:'Glyphicons Halflings';content:""\e113"";float:right;color:#fff;margin:2px 10px 10px}
		                                            .accordion-toggle.collapsed:after{font-family:'Glyphicons Halflings';content:""\e114"";float:right;color:#fff;margin:2px 10px 10px}
                                                    .headerBanner {
			                                            background-color: #e74c2e;
		                                            }
                                                </style>
                                                <script src=""calc/js/jquery-1.9.1.min.js""></script>
                                                " +
                                                @"
                                                </head>
                                                <body>";

                    // The parent is rendered as a titled block only when it has content.
                    // parentItem itself is dereferenced here, so RX needs a non-null parent.
                    var parentHtml = string.IsNullOrEmpty(parentItem.ContentHtml) ? "" : GetRxParentItemHtml(parentItem);
                    // RX panels keep the list order of contentItems; unlike MG they are not sorted
                    // by Order, and a null list would throw inside the foreach.
                    var bodyHtml = FormatGuidelineContent(contentItems);
                    obj.GuidelineContent = parentHtml + bodyHtml;
                    break;
                case AppName.MG:
                    obj.HeaderContent = @"<head>
                                                <meta name=""viewport"" content=""width=device-width, initial-scale=1.0, maximum-scale=4.0, user-scalable=yes"" />
                                                <script src=""calc/js/jquery-1.9.1.min.js""></script>
                                                <script src=""calc/js/knockout-3.4.0.js""></script>
                                                <script src=""calc/bootstrap-3.3.5-dist/js/bootstrap.min.js""></script> 
                                                

                                                <link rel=""stylesheet"" type=""text/css"" href=""calc/bootstrap-3.3.5-dist/css/bootstrap-theme.min.css""></link>
                                                <link rel=""stylesheet"" type=""text/css"" href=""calc/bootstrap-3.3.5-dist/css/prefixed.bootstrap.css""></link>
                                                <link rel=""stylesheet"" type=""text/css"" href=""calc/bootstrap-3.3.5-dist/css/bootstrap.min.css""></link>
                                                <link rel=""stylesheet"" type=""text/css"" href=""global/caguide.css""></link>
                                                
                                                <style>.searchHighlight{color:#d14;background-color:#faf2cc;font-weight:700}</style>
                                                </head>
                                                <body>
                                                <div class=""container"">";

                    // A null list and an empty list both take the else branch, so only the
                    // parent's HTML is shown.
                    if (contentItems?.Count > 0)
                    {
                        // Items are sorted by Order and joined with <br/>, and the parent HTML is
                        // put in front with no separator. For example, a parent "P" and items
                        // (Order 2, "B") and (Order 1, "A") give "PA<br/>B". A null parent adds
                        // nothing.
                        obj.GuidelineContent = parentItem?.ContentHtml + string.Join("<br/>", (from c in contentItems.ToList() orderby c.Order select c.ContentHtml));
                    }
                    else
                    {
                        // Falling back to "" keeps GuidelineContent non-null for the Replace calls
                        // in StripUnwantedHtml.
                        obj.GuidelineContent = parentItem?.ContentHtml ?? "";
                    }
                    // Closes the container div that the MG header opens. Inserting at index 0
                    // places it before the footer script, so the script sits outside the container
                    // but still before </body>.
                    obj.FooterContent = obj.FooterContent.Insert(0, @"</div>");
                    break;
                default:
                    // The crash report carries the current guide and package ids from
                    // App.UserProfile so the bad app name can be traced.
                    Crashes.TrackError(new ArgumentOutOfRangeException($"appName not found on guideId: {App.UserProfile.CurrentGuide.GuideId}, packageId: {App.UserProfile.CurrentGuide.PackageId}"));
                    throw new ArgumentOutOfRangeException(nameof(appName), appName, null);
            }

            // Only GuidelineContent is stripped here; the header and footer built above keep their
            // head and body tags.
            StripUnwantedHtml(obj);

            return obj;
        }

        /// <summary>
        /// Title and content are inserted as raw HTML with no encoding, so markup in either is
        /// rendered as markup.
        /// </summary>
        private static string GetRxParentItemHtml(PackageRow parentItem)
        {
            return $@"
            <div class=""parentTitle"">
        	    <h3>{parentItem.Title}</h3>
       	    </div>
            <div class=""parentContent"">
        	    {parentItem.ContentHtml}
       	    </div>";
        }

        /// <summary>
        /// Turns each item into a Bootstrap accordion panel. The toggle link's href "#{Id}" targets
        /// the body div whose id is Id. An item with IsOpen true gets no collapsed class on the
        /// heading and "in" on the body, so it starts expanded. For example, a closed item with Id
        /// 7 gives heading class "accordion-toggle collapsed" and body class "accordion-body
        /// collapse ". An empty list returns "".
        /// </summary>
        private static string FormatGuidelineContent(List<PackageRow> items)
        {
            var bodyhtml = "";

            // Process all the contentItems
            foreach (var contentItem in items)
            {
                var headingClass = contentItem.IsOpen ? "" : "collapsed";
                var bodyClass = contentItem.IsOpen ? "in" : "";

                bodyhtml += $@"<div class=""accordion-group"" style="""">
	                                    <div class=""accordion-heading headerBanner"">
		                                    <div style=""display:inline-block; width:100%"">
			                                    <a data-statId=""1"" style="""" class=""accordion-toggle {headingClass}"" data-toggle=""collapse"" href=""#{contentItem.Id.ToString()}"">
				                                    {contentItem.Title}
			                                    </a>
		                                    </div>
	                                    </div>
	                                    <div id=""{contentItem.Id.ToString()}"" class=""accordion-body collapse {bodyClass}"">
		                                    <div class=""accordion-inner"">
			                                    {contentItem.ContentHtml}
		                                    </div>
	                                    </div>
                                    </div>";
            }

            return bodyhtml;
        }

        /// <summary>
        /// Removes only these exact lowercase tags, with a case-sensitive Replace. Forms like
        /// &lt;BODY&gt; or &lt;html lang="en"&gt; are left in place.
        /// </summary>
        private static void StripUnwantedHtml(WebContent obj)
        {
            obj.GuidelineContent = obj.GuidelineContent.Replace("<html>", "");
            obj.GuidelineContent = obj.GuidelineContent.Replace("</html>", "");
            obj.GuidelineContent = obj.GuidelineContent.Replace("<body>", "");
            obj.GuidelineContent = obj.GuidelineContent.Replace("</body>", "");
            obj.GuidelineContent = obj.GuidelineContent.Replace("<head>", "");
            obj.GuidelineContent = obj.GuidelineContent.Replace("</head>", "");
        }
    }
}
