/*
 * Applies one pushed event message to local data. It stores the message, then dispatches on the
 * two-letter MessageType to a repository, the download manager or a push notification, and finally
 * records the highest event id seen per short code and type. Each data case parses Content into
 * its model and hands it to ProcessDbWork, which maps MessageAction to add, delete or update.
 * Services come from a fresh container scope on every call, and the max-id map in App.MaxEvents is
 * persisted to preferences after each message.
 */
using CombinedApp.ApiClient;
using CombinedApp.DAL;
using CombinedApp.Extensions;
using CombinedApp.Helpers;
using CombinedApp.Interfaces;
using CombinedApp.Models;
using NLog;
using Prism.Ioc;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace CombinedApp.Services
{
    public class EventProcessor:IEventProcessor
    {
        /// <summary>
        /// Re-resolved from the scope at the start of every ProcessEventMessage call and used only
        /// by the CF and MF cases. Because it is instance state, overlapping calls on one instance
        /// share it.
        /// </summary>
        private FileDownloadService _fileDownloadService;
        private static Logger Logger = LogManager.GetCurrentClassLogger();

        public EventProcessor()
        {
            Logger.Info("EventProcessor constructed");
        }

        /// <summary>
        /// Tests the message.
        /// </summary>
        public async void TestMessage()
        {
        }

        /// <summary>
        /// A null message or null Content returns at once, without storing anything or touching the
        /// max ids. Nothing here catches exceptions, so a case that throws skips UpdateMaxEventIds
        /// while the message stays recorded.
        /// </summary>
        public async Task ProcessEventMessage(EventMessage message)
        {
            if (message == null || message.Content == null)
                return;
         
            Logger.Info("PROCESSING PUSH MESSAGE "+message.MessageType+" "+message.MessageAction);

            using (var sc = ContainerLocator.Container.CreateScope())
            {
                // The message is saved under its Id before any case runs. Unknown types, MO, KO
                // and messages whose Content fails to parse are therefore still recorded.
                var repo = sc.Resolve<IEventMessageRepository>();

                //service resolution
                _fileDownloadService = sc.Resolve<FileDownloadService>();

                //---record event---//
                await repo.AddOrUpdateAsync(message, message.Id);

                //process update
                switch (message.MessageType)
                {
                    // Case labels match exactly, so a lower-case type falls through every case,
                    // yet UpdateMaxEventIds still counts it under the upper-cased type. BR shows
                    // Summary as a local notification titled with the app display name and never
                    // parses Content.
                    case "BR":
                        var service = sc.Resolve<IPushNotification>();
                        service.DisplayPushNotification(Constants.GetAppDisplayName(), message.Summary);
                        break;
                    case "CA":
                        var calcRepo = sc.Resolve<ICalculatorRepository>(); 

                        // When Content does not parse as the case's model, the case does nothing;
                        // every repository case below follows this pattern.
                        if (message.Content.TryParseJsonToType<Calculator>(out var calc))
                        {
                            await ProcessDbWork(calcRepo, calc, message.MessageAction, calc.Id);
                        }

                        break;
                    case "CF":
                        // The parsed AppFile only gates the call. The file service receives the
                        // whole message in a one-item list, and its result is queued with the
                        // download manager.
                        if (message.Content.TryParseJsonToType<AppFile>(out var coreFile))
                        {
                            await sc.Resolve<IDownloadTaskManager>().ScheduleDownloads(await _fileDownloadService.ProcessCoreFileEvents(new List<EventMessage> { message }), true);
                        }

                        break;
                    case "GR":
                        var gradeRepo = sc.Resolve<IGradeRepository>();

                        if (message.Content.TryParseJsonToType<Grade>(out var grade))
                        {
                            await ProcessDbWork(gradeRepo, grade, message.MessageAction, grade.Id);
                        }

                        break;
                    case "GU":
                        Logger.Debug("GUIDE UPDATE -> ");
                        var dtm = sc.Resolve<IDownloadTaskManager>();
                        var pkRepo = sc.Resolve<IPackageRepository>();


                        if (message.Content.TryParseJsonToType<GuideUpdateEventModel>(out var guModel))
                        {
                           var pkgModel =
                               await pkRepo.FindAsync(p => p.GuideId == guModel.GuideId && p.IsDownloaded);

                            // A guide with no downloaded package (one only listed) is not installed
                            // on this device, so the update is ignored.
                            if (pkgModel == null)
                                break;

                            await dtm.UpdateCheck(message.ShortCode, pkgModel.GuideId,
                                pkgModel.PackageId);
                        }

                        break;
                    case "MF":
                        if (message.Content.TryParseJsonToType<AppFile>(out var moFile))
                        {
                            // Same flow as CF, except that the file service also receives the
                            // message's ShortCode.
                            await sc.Resolve<IDownloadTaskManager>().ScheduleDownloads(await _fileDownloadService.ProcessOrganisationFileEvents(new List<EventMessage> { message}, message.ShortCode), true);
                        }

                        break;
                    // MO and KO get only the recording and max-id steps around the switch.
                    case "MO":
                        break;
                    case "PA":
                        var paRepo = sc.Resolve<IPracticeAreaRepository>();

                        if (message.Content.TryParseJsonToType<PracticeArea>(out var pa))
                        {
                            await ProcessDbWork(paRepo, pa, message.MessageAction, pa.Id);
                        }

                        break;
                    case "PR":
                        var prRepo = sc.Resolve<IProfessionRepository>();

                        if (message.Content.TryParseJsonToType<Profession>(out var pr))
                        {
                            await ProcessDbWork(prRepo, pr, message.MessageAction, pr.Id);
                        }

                        break;
                    case "CT":
                        var ctRepo = sc.Resolve<ICategoryRepository>();

                        if (message.Content.TryParseJsonToType<Category>(out var ct))
                        {
                            await ProcessDbWork(ctRepo, ct, message.MessageAction, ct.Id);
                        }

                        break;
                    case "ST":
                        var stRepo = sc.Resolve<ICategoryServiceTypeRepository>();

                        if (message.Content.TryParseJsonToType<CategoryServiceType>(out var st))
                        {
                            await ProcessDbWork(stRepo, st, message.MessageAction, st.Id);
                        }

                        break;
                    case "CS":
                        var csRepo = sc.Resolve<ICategorySpecialityRepository>();

                        if (message.Content.TryParseJsonToType<CategorySpeciality>(out var cs))
                        {
                            await ProcessDbWork(csRepo, cs, message.MessageAction, cs.Id);
                        }

                        break;
                    case "LC":
                        var locRepo = sc.Resolve<ILevelOfCareRepository>();

                        if (message.Content.TryParseJsonToType<LevelOfCare>(out var loc))
                        {
                            await ProcessDbWork(locRepo, loc, message.MessageAction, loc.Id);
                        }
                        break;
                    case "PT":
                        var ptRepo = sc.Resolve<IProfileTypeRepository>();

                        if (message.Content.TryParseJsonToType<ProfileType>(out var pt))
                        {
                            await ProcessDbWork(ptRepo, pt, message.MessageAction, pt.Id);
                        }

                        break;
                    case "SR":
                        var rRepo = sc.Resolve<IRegionRepository>();

                        if (message.Content.TryParseJsonToType<RegionDetail>(out var reg))
                        {
                            await ProcessDbWork(rRepo, reg, message.MessageAction, reg.Id);
                        }

                        break;
                    case "KO":
                        break;
                }

                UpdateMaxEventIds(message);
            }
        }

        /// <summary>
        /// Keys App.MaxEvents by short code, with null or empty mapped to "_", then by the
        /// upper-cased message type, creating each level on first use. For example, a CA message
        /// with id 57 and no short code sets MaxEvents["_"]["CA"] to 57 unless a higher id is
        /// already stored.
        /// </summary>
        private static void UpdateMaxEventIds(EventMessage message)
        {
            var shortCode = string.IsNullOrEmpty(message.ShortCode) ? "_" : message.ShortCode;

            if (!App.MaxEvents.ContainsKey(shortCode))
            {
                App.MaxEvents.Add(shortCode, new Dictionary<string, int>());
            }
            if (!App.MaxEvents[shortCode].ContainsKey(message.MessageType.ToUpperInvariant()))
            {
                App.MaxEvents[shortCode].Add(message.MessageType.ToUpperInvariant(), 0);
            }
            // Keeps the higher of the stored id and this message's id, so out-of-order delivery
            // cannot move the max backwards.
            App.MaxEvents[shortCode][message.MessageType.ToUpperInvariant()] = Math.Max(App.MaxEvents[shortCode][message.MessageType.ToUpperInvariant()], message.Id);
            
            // The whole map is serialized to JSON under one preferences key after every message,
            // so it persists between app runs.
            Preferences.Set("maxEvents", Newtonsoft.Json.JsonConvert.SerializeObject(App.MaxEvents));
        }

        /// <summary>
        /// AD adds the entity and UP updates it under key. PB and any unknown action do nothing,
        /// and nothing is returned, so callers cannot tell which path ran.
        /// </summary>
        public static async Task ProcessDbWork<T>(IGenericRepository<T> repo, T entity, string action, int key) where T: class
        {
            switch (action)
            {
                case "AD":
                    await repo.AddAsync(entity);
                    break;
                case "RM":
                    // RM deletes the stored instance loaded by key, not the parsed entity; a key
                    // that is not stored is a silent no-op.
                    var delEntity = await repo.GetAsync(key);

                    if (delEntity == null)
                        break;

                    await repo.DeleteAsync(delEntity);   
                    break;
                case "UP":
                    await repo.UpdateAsync(entity, key);
                    break;
                case "PB":

                    break;
            }
        }
    }
}
