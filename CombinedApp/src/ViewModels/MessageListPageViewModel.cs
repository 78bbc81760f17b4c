/*
 * View model for a message list that shows stored event messages newest first and lets the user
 * delete them. Each navigation to the page reloads all messages from the repository. Clearing
 * deletes the loaded list from the repository and then shows an empty one.
 */
using System.Collections.Generic;
using System.Linq;
using CombinedApp.ApiClient;
using CombinedApp.DAL;
using CombinedApp.Models;
using Humanizer;
using Prism.Commands;
using Prism.Navigation;

namespace CombinedApp.ViewModels
{
    public class MessageListPageViewModel : ViewModelBase
    {
        private List<EventMessage> _messages;
        private EventMessage _selectedItem;
        private IEventMessageRepository _eventDb { get; set; }

        public DelegateCommand ItemTappedCommand
        {
            get
            {
                return new DelegateCommand(ExecuteItemTappedCommand);
            }
        }
        
        public DelegateCommand ClearAllCommand
        {
            get
            {
                return new DelegateCommand(ExecuteClearAllCommand);
            }
        }

        public MessageListPageViewModel(INavigationService navigationService,
            IEventMessageRepository eventRepository) : base(navigationService)
        {
            _eventDb = eventRepository;
            Title = "Messages";
        }

        private async void ExecuteClearAllCommand()
        {
            // Only the messages loaded on the last navigation are deleted; anything stored since
            // then stays in the repository until the page is reloaded and cleared again.
            await _eventDb.DeleteRangeAsync(Messages);
            Messages = new List<EventMessage>();
        }

        private async void ExecuteItemTappedCommand()
        {
            if (SelectedItem == null)
            {
                return;
            }

            // A tap does nothing but reset the selection to null, so a later tap on the same row
            // counts as a change again.
            SelectedItem = null;
        }

        public EventMessage SelectedItem
        {
            get => _selectedItem;
            set => SetProperty(ref _selectedItem, value);
        }
        
        public List<EventMessage> Messages
        {
            get => _messages;
            set => SetProperty(ref _messages, value);
        }
        
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            var events = await _eventDb.GetAllAsync();

            Messages = events.OrderByDescending(o => o.Created).ToList();
            
            base.OnNavigatedTo(parameters);
        }
    }
}
