/*
 * Edits a note attached to a content row and saves the note as HTML. OnNavigatedTo takes an
 * existing "note" parameter. When that parameter is null, it builds a new Note from the
 * "parentItem" row and adds it to the repository at once. GetHtmlCommand receives the rich text
 * editor and copies its HTML into Note. It then stamps Modified, upserts the note by UniqueId,
 * shows a toast, broadcasts "NoteUpdated" and pushes the notes through the profile service.
 */
using System;
using System.Net.Http;
using CombinedApp.ApiClient;
using CombinedApp.DAL;
using CombinedApp.DAL.Entities;
using CombinedApp.Helpers;
using CombinedApp.Interfaces;
using Prism.Commands;
using Prism.Ioc;
using Prism.Navigation;
using Syncfusion.XForms.RichTextEditor;
using Xamarin.Forms;
using Newtonsoft.Json;
using CombinedApp.Models;
using CombinedApp.Services;

namespace CombinedApp.ViewModels
{
    public class EditNotePageViewModel : ViewModelBase
    {
        private readonly IProfileService _profileService;
        private Note _note;

        public Note Note
        {
            get => _note;
            set => SetProperty(ref _note, value);
        }
        public string MyText { get; set; }

        public EditNotePageViewModel(INavigationService navigationService, IProfileService profileService)
           : base(navigationService)
        {
            _profileService = profileService;
            Title = "Edit Note";
        }



        public DelegateCommand<object> GetHtmlCommand => new DelegateCommand<object>(GetHtmlString);

        /// <summary>
        /// The command parameter must be the SfRichTextEditor itself, because the HTML is read from
        /// that control.
        /// </summary>
        public async void GetHtmlString(object rte)
        {
            var plainText = (rte as SfRichTextEditor).Text;
            var htmlText = (rte as SfRichTextEditor).GetHtmlString();
            Note.Content = htmlText;
            // Modified is stored in UTC, to match Created, which is also set from DateTime.UtcNow.
            Note.Modified = DateTime.UtcNow;

            using (var sc = ContainerLocator.Container.CreateScope())
            {
                INoteRepository _noteDb = sc.Resolve<INoteRepository>();
                // A new note was already added when the page opened, so for that note this call
                // updates the stored row keyed by UniqueId.
                await _noteDb.AddOrUpdateAsync(Note, Note.UniqueId);
                await Device.InvokeOnMainThreadAsync(() =>
                {
                    ToastHelper.SendMessage("Note saved");
                });

                // The message is sent with this view model as the sender, so subscribers must
                // listen for EditNotePageViewModel.
                MessagingCenter.Send(this, "NoteUpdated");
                // Only notes are pushed here (updateBookmarks is false), because bookmarks are not
                // changed on this page.
                await _profileService.UpdateCognitoProfile(updateBookmarks: false, updateNotes: true);
            }
        }

        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            App.KeyboardManager.ShowKeyboard();
            if (parameters != null)
            {
                var note = (Note)parameters["note"];
                var currentItem = (PackageRow)parameters["parentItem"];

                // When no note is passed, "parentItem" must be present. The new note takes its
                // GuideId, UniqueId and Title from that row.
                if (note == null)
                {
                    using (var sc = ContainerLocator.Container.CreateScope())
                    {
                        INoteRepository _noteDb = sc.Resolve<INoteRepository>();
                        Note = new Note
                        {
                            Created = DateTime.UtcNow,
                            GuideId = currentItem.GuideId,
                            UniqueId = currentItem.UniqueId,
                            Title = currentItem.Title
                        };

                        await _noteDb.AddAsync(Note);
                    }
                    // This path returns before base.OnNavigatedTo, so the base handler runs only
                    // for an existing note or for null parameters.
                    return;
                }
                else
                {
                    Note = note;
                }
            }
            base.OnNavigatedTo(parameters);
        }
    }
}
