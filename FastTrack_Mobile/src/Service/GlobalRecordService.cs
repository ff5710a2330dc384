/*
 * Keeps the current user's task lists and pending task records, and uploads those records to the
 * server. Task lists are split by the user group's authorizations into read, no-read and write
 * lists, cached as JSON in the application properties, and restored from there when the shared
 * instance is first built. Each record lives in its own subfolder of a per-user working directory;
 * a subfolder holding the record file counts as pending. SendRecords uploads the attachments and
 * then the record on a background task, and deletes the folder once the server answers. The record
 * methods return early while BaseDirectoryPath or UserIdentifier is null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using FastTrack_Mobile.Helpers;
using FastTrack_Mobile.Model;
using FastTrack_Mobile.Model.ApiResult;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace FastTrack_Mobile.Service
{
    public class GlobalRecordService
    {
        /// <summary>
        /// The instance is built lazily on first access, and its constructor reads
        /// Application.Current.Properties, so Instance must not be touched before the Xamarin.Forms
        /// application exists.
        /// </summary>
        public static GlobalRecordService Instance => _sharedService.Value;
        private static readonly Lazy<GlobalRecordService> _sharedService = new Lazy<GlobalRecordService>(() => new GlobalRecordService());

        /// <summary>
        /// These two values are static and shared by every caller, so setting UserIdentifier
        /// switches which user's records all record methods see.
        /// </summary>
        public static string BaseDirectoryPath { get; set; }
        public static string UserIdentifier { get; set; }

        /// <summary>
        /// This returns null while either part is unset. Otherwise it combines the two parts, for
        /// example "/data" and "42" into "/data/42", and creates that directory on every read if it
        /// is missing.
        /// </summary>
        public static string WorkingDirectoryPath
        {
            get
            {
                if (BaseDirectoryPath == null || UserIdentifier == null)
                    return null;

                string userDirectory = Path.Combine(BaseDirectoryPath, UserIdentifier);
                if (!Directory.Exists(userDirectory))
                {
                    Directory.CreateDirectory(userDirectory);
                }
                return userDirectory;
            }
        }

        /// <summary>
        /// Each cached list is restored on its own. A missing key or a deserialization exception
        /// leaves that list null, and the null checks below then replace it with an empty list. The
        /// three lists are therefore never null once construction finishes.
        /// </summary>
        public GlobalRecordService()
        {
            //read lists
            if (Xamarin.Forms.Application.Current.Properties.ContainsKey("TaskListReadJSON"))
            {
                try
                {
                    string jsonTaskListRead = Xamarin.Forms.Application.Current.Properties["TaskListReadJSON"] as string;
                    TaskListRead =
                        JsonConvert.DeserializeObject<List<FTApiTask>>(jsonTaskListRead);
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                }
            }
            //noread
            if (Xamarin.Forms.Application.Current.Properties.ContainsKey("TaskListNoReadJSON"))
            {
                try
                {
                    string jsonTaskListNoRead = Xamarin.Forms.Application.Current.Properties["TaskListNoReadJSON"] as string;
                    TaskListNoRead =
                        JsonConvert.DeserializeObject<List<FTApiTask>>(jsonTaskListNoRead);
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                }
            }
            //write
            if (Xamarin.Forms.Application.Current.Properties.ContainsKey("TaskListWriteJSON"))
            {
                try
                {
                    string jsonTaskListWrite = Xamarin.Forms.Application.Current.Properties["TaskListWriteJSON"] as string;
                    TaskListWrite =
                        JsonConvert.DeserializeObject<List<FTApiTask>>(jsonTaskListWrite);
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                }
            }

            if (TaskListRead == null)
            {
                TaskListRead = new List<FTApiTask>();
            }
            if (TaskListNoRead == null)
            {
                TaskListNoRead = new List<FTApiTask>();
            }
            if (TaskListWrite == null)
            {
                TaskListWrite = new List<FTApiTask>();
            }
        }

        /// <summary>
        /// These hold the tasks the group may read, every other task from the full list, and the
        /// write-authorized tasks that are also EditableInApp. Write is checked apart from read, so
        /// a task can be in both Read and Write, or in both NoRead and Write.
        /// </summary>
        public List<FTApiTask> TaskListRead { get; private set; }
        public List<FTApiTask> TaskListNoRead { get; private set; }
        public List<FTApiTask> TaskListWrite { get; private set; }

        /// <summary>
        /// This returns without changes when there is no current user or the user has no group,
        /// because the group id is needed to fetch the authorizations.
        /// </summary>
        public async Task UpdateTaskList()
        {
            if ((Xamarin.Forms.Application.Current as App).CurrentUser?.Group == null)
                return;

            bool showLoading = TaskListRead == null || TaskListWrite == null;
            if (showLoading)
                await (Xamarin.Forms.Application.Current as App).ShowLoading();

            try
            {
                //update userinfo
                var info = await FTApiService.Instance.UserInfo((Xamarin.Forms.Application.Current as App).CurrentUser.UserId);
                if (info != null)
                    (Xamarin.Forms.Application.Current as App).CurrentUser = info;

                var userGroup = await FTApiService.Instance.UserGroupInfo((Xamarin.Forms.Application.Current as App).CurrentUser.Group.GroupId);
                var list = await FTApiService.Instance.TaskListFull();
                // A null task list leaves the previous lists and the cached JSON untouched.
                if (list != null)
                {
                    // Fresh list objects replace the old ones instead of being cleared, so a
                    // caller holding the old reference keeps the old content.
                    TaskListRead = new List<FTApiTask>();
                    TaskListNoRead = new List<FTApiTask>();
                    TaskListWrite = new List<FTApiTask>();
                    foreach (var task in list)
                    {
                        // Example: if the group has only a Read authorization for task 7, that
                        // task goes into Read but not Write. If it has only a Write authorization
                        // for task 9, and task 9 is EditableInApp, the task goes into NoRead and
                        // Write.
                        var canRead = userGroup.Authorizations.Where(x => x.Task?.TaskId == task.TaskId && x.Type == FTApiUserGroupAuthorization.AuthorizationType.Read).Any();
                        var canWrite = userGroup.Authorizations.Where(x => x.Task?.TaskId == task.TaskId && x.Type == FTApiUserGroupAuthorization.AuthorizationType.Write).Any();

                        if (canRead)
                        {
                            TaskListRead.Add(task);
                        }
                        else
                        {
                            TaskListNoRead.Add(task);
                        }
                        if (canWrite && task.EditableInApp)
                        {
                            TaskListWrite.Add(task);
                        }
                    }
                        
                    
                    // Each list is written to the application properties and saved to storage, so
                    // the constructor can restore it on the next start without a network call.
                    var jsonTaskListRead = JsonConvert.SerializeObject(TaskListRead);
                    if(jsonTaskListRead != null)
                    {
                        Xamarin.Forms.Application.Current.Properties["TaskListReadJSON"] = jsonTaskListRead;
                        await Xamarin.Forms.Application.Current.SavePropertiesAsync();
                    }
                    //noread
                    var jsonTaskListNoRead = JsonConvert.SerializeObject(TaskListNoRead);
                    if (jsonTaskListNoRead != null)
                    {
                        Xamarin.Forms.Application.Current.Properties["TaskListNoReadJSON"] = jsonTaskListNoRead;
                        await Xamarin.Forms.Application.Current.SavePropertiesAsync();
                    }
                    //write
                    var jsonTaskListWrite = JsonConvert.SerializeObject(TaskListWrite);
                    if (jsonTaskListWrite != null)
                    {
                        Xamarin.Forms.Application.Current.Properties["TaskListWriteJSON"] = jsonTaskListWrite;
                        await Xamarin.Forms.Application.Current.SavePropertiesAsync();
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure, such as a network exception, is logged and swallowed, so the
                // loading indicator below is still hidden.
                Console.WriteLine(e);
            }
            if (showLoading)
                await (Xamarin.Forms.Application.Current as App).HideLoading();
        }

        /// <summary>
        /// This returns null when there is no working directory. Each record gets a new GUID-named
        /// folder, so records never share a folder. The current coordinates may still be null here;
        /// SendRecords fills them in at upload time.
        /// </summary>
        public TaskRecord CreateTaskRecord(FTApiTask task)
        {
            if (WorkingDirectoryPath == null)
                return null;

            //create folder
            var recordDirectory = Path.Combine(WorkingDirectoryPath, Guid.NewGuid().ToString());
            Directory.CreateDirectory(recordDirectory);

            //create record
            return new TaskRecord(recordDirectory, task)
            {
                Latitude = LocationService.Instance.CurrentLatitude,
                Longitude = LocationService.Instance.CurrentLongitude
            };
        }

        /// <summary>
        /// This counts only the subfolders that contain TaskRecord.RecordFileName, and returns zero
        /// without a working directory. Example: three subfolders, two of which hold the file, give
        /// 2.
        /// </summary>
        public int PendingRecords
        {
            get
            {
                if (WorkingDirectoryPath == null)
                    return 0;

                int counter = 0;
                var subpaths = Directory.GetDirectories(WorkingDirectoryPath);
                foreach (var dir in subpaths)
                {
                    var file = Path.Combine(dir, TaskRecord.RecordFileName);
                    if (File.Exists(file))
                        counter++;
                }

                return counter;
            }
        }

        /// <summary>
        /// Subfolders without the record file are deleted recursively. Pending records, which have
        /// that file, are kept.
        /// </summary>
        public void CleanRecords()
        {
            if (WorkingDirectoryPath == null)
                return;

            var subpaths = Directory.GetDirectories(WorkingDirectoryPath);
            foreach (var dir in subpaths)
            {
                var file = Path.Combine(dir, TaskRecord.RecordFileName);
                if (!File.Exists(file))
                    Directory.Delete(dir, true);
            }
        }

        /// <summary>
        /// This is raised on the main thread with the remaining count before each record is
        /// handled. If any subfolders were found, it is raised once more with Remaining set to 0 at
        /// the end of the pass.
        /// </summary>
        public event EventHandler<TaskSendStatusChangedEventArgs> TaskSendStatusChanged;

        public class TaskSendStatusChangedEventArgs : EventArgs
        {
            public int Remaining { get; set; }
        }

        /// <summary>
        /// This lets only one send pass run at a time. It is set before the background work starts
        /// and reset when the pass ends or stops early.
        /// </summary>
        public bool IsSending { get; private set; } = false;

        /// <summary>
        /// This returns at once. The pass runs in a Task built from an async lambda, and such a
        /// Task completes at the lambda's first await, so callers cannot await the pass; IsSending
        /// is the only way to see whether it is still running.
        /// </summary>
        public void SendRecords()
        {
            if (IsSending)
                return;
            if (!FTApiService.Instance.IsAuthorized)
                return;
            if (WorkingDirectoryPath == null)
                return;

            IsSending = true;

            new System.Threading.Tasks.Task(async () =>
            {
                // The pass waits two seconds before it scans the working directory.
                await System.Threading.Tasks.Task.Delay(2000);
             
                // Logged out meanwhile: the pass ends, and a later call may start a new one.
                if (UserIdentifier == null)
                {
                    IsSending = false;
                    return;
                }

                // The folder list is taken once per pass, so records created after this point wait
                // for a later call.
                var subpaths = Directory.GetDirectories(WorkingDirectoryPath);
                int sentCounter = 0;
                foreach (var dir in subpaths)
                {
                    FileLogger.Instance.Log(subpaths.Length - sentCounter + " record(s) pending");

                    var file = Path.Combine(dir, TaskRecord.RecordFileName);
                    // Authorization is checked for each record, so after a logout the loop still
                    // walks the folders but uploads nothing more.
                    if (File.Exists(file) && FTApiService.Instance.IsAuthorized)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            // Example: with 4 folders, the first record reports Remaining 4 and
                            // the next one reports 3.
                            TaskSendStatusChanged?.Invoke(this, new TaskSendStatusChangedEventArgs() { Remaining = subpaths.Length - sentCounter });
                        });

                        string jsonString = File.ReadAllText(file, Encoding.UTF8);
                        if (jsonString == null)
                        {
                            FileLogger.Instance.Log("error reading json file, skipping transfer");
                        }
                        try
                        {
                            var record = JsonConvert.DeserializeObject<TaskRecord>(jsonString);
                            // Setting FolderPath to the folder being processed makes the record
                            // and attachment paths resolve against where the file actually is.
                            record.FolderPath = dir;
                            //liefere defaults
                            if (record.Latitude == null)
                                record.Latitude = LocationService.Instance.CurrentLatitude;
                            if (record.Longitude == null)
                                record.Longitude = LocationService.Instance.CurrentLongitude;
                            // A record that still has no coordinates after the defaults stays on
                            // disk for a later pass.
                            if (record.Latitude == null || record.Longitude == null)
                            {
                                FileLogger.Instance.Log("no gps position found, skipping transfer");
                                continue;
                            }

                            // Each attachment gets one retry. The first attachment that still
                            // fails ends the attachment loop and shows an alert if the server
                            // reported an error, or a toast otherwise. The record then stays on
                            // disk, and a later pass uploads all of its attachments again.
                            bool fileUploadSuccessful = true;
                            var attachments = new List<FTApiMediaAttachment>();
                            foreach (var media in record.MediaAttachments)
                            {
                                media.FolderPath = dir;
                                var filePath = media.GetFullFilepath();

                                FTApiFile fileUpload = await FTApiService.Instance.FileUpload(filePath);
                                if (fileUpload == null)
                                {
                                    fileUpload = await FTApiService.Instance.FileUpload(filePath);
                                }
                                if(fileUpload != null)
                                {
                                    // The server's file id replaces the local file as the
                                    // attachment value.
                                    attachments.Add(new FTApiMediaAttachment()
                                    {
                                        Type = media.Type,
                                        Value = fileUpload.FileId,
                                        Comment = media.Comment
                                    });
                                }  
                                else
                                {
                                    if (FTApiService.Instance.LastError != null)
                                    {
                                        var status = FTApiService.Instance.LastError.GetGermanStatusDescription();
                                        Device.BeginInvokeOnMainThread(() =>
                                        {
                                            Acr.UserDialogs.UserDialogs.Instance.Alert(
                                                status,
                                                "Es ist ein Fehler aufgetreten", null);
                                        });
                                    }
                                    else
                                    {
                                        Device.BeginInvokeOnMainThread(() =>
                                        {
                                            Acr.UserDialogs.UserDialogs.Instance.Toast("Verbindungsfehler beim Fileupload");
                                        });
                                    }

                                    fileUploadSuccessful = false;
                                    break;
                                }
                            }

                            if (!fileUploadSuccessful)
                            {
                                FileLogger.Instance.Log("error uploading attached file, skipping task upload ");
                                continue;
                            }

                            
                            // With no successful attachments, null is sent instead of an empty
                            // array.
                            bool? resp = await FTApiService.Instance.ObjectRecordTask(
                                    record.InternalObjectId,
                                    record.WorldId,
                                    record.Task.TaskId,
                                    record.Latitude.Value,
                                    record.Longitude.Value,
                                    record.Text,
                                    attachments.Count > 0 ? attachments.ToArray() : null);

                            
                            if (resp == true)
                            {
                                FileLogger.Instance.Log("transfer successful");
                                Directory.Delete(dir, true);
                            }
                            else if (FTApiService.Instance.LastError != null)
                            {
                                // When the server reported an error, the folder is deleted just as
                                // on success, so the record is discarded rather than retried.
                                Directory.Delete(dir, true);
                                var status = FTApiService.Instance.LastError.GetGermanStatusDescription();
                                FileLogger.Instance.Log($"transfer failed: {status}");
                                Device.BeginInvokeOnMainThread(() =>
                                    {
                                        Acr.UserDialogs.UserDialogs.Instance.Alert(
                                            status,
                                            "Es ist ein Fehler aufgetreten", null);
                                    });
                            }
                            else
                            {
                                // With no server error, the device is treated as offline and the
                                // folder is kept for a later pass.
                                FileLogger.Instance.Log($"transfer failed: device offline");

                            }
                        }
                        catch (Exception e)
                        {
                            // An exception in one record is logged, the folder stays, and the loop
                            // goes on to the next folder.
                            Console.WriteLine(e);
                            FileLogger.Instance.Log(e.ToString());
                        }

                        // This also counts records that failed without a `continue`, because it
                        // tracks folders handled in this pass, not uploads that succeeded.
                        sentCounter++;
                    }
                }
                // IsSending is reset before the final event is raised, so a handler can start a
                // new pass.
                IsSending = false;
                if (subpaths.Length > 0)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        TaskSendStatusChanged?.Invoke(this, new TaskSendStatusChangedEventArgs() { Remaining = 0 });
                    });
                }
            }).Start();
        }
        /// <summary>
        /// This stays null until the first successful UpdateLocationList.
        /// </summary>
        public List<FTApiLocation> LocationList { get; private set; }

        public async Task UpdateLocationList()
        {
            // The loading indicator is shown only while no list has been loaded yet. After that,
            // refreshes run silently, and a null result keeps the old list.
            bool showLoading = LocationList == null;
            if (showLoading)
                await (Xamarin.Forms.Application.Current as App).ShowLoading();

            try
            {
                var list = await FTApiService.Instance.LocationList();
                if (list != null)
                {
                    LocationList = list;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
            if (showLoading)
                await (Xamarin.Forms.Application.Current as App).HideLoading();
        }

        /// <summary>
        /// This returns the name of the first location, in list order, whose radius contains the
        /// point. Otherwise it returns the coordinates rounded to four decimals, for example
        /// 48.123456 as "48.1235".
        /// </summary>
        public string LocationNameForLatLong(double Latitude, double Longitude)
        {
            if(LocationList != null)
            {
                var currentLocation = new Location(Latitude, Longitude);
                foreach(var location in LocationList)
                {
                    // The distance is computed in kilometres and multiplied by 1000, so Radius is
                    // compared in metres. For example, 0.15 km becomes 150 m, which matches a
                    // location with radius 200.
                    var distanceMeters = currentLocation.CalculateDistance(location.Latitude, location.Longitude, DistanceUnits.Kilometers) * 1000.0;
                    if(distanceMeters < location.Radius)
                    {
                        return location.Name;
                    }
                }
            }

            return $"{Latitude.ToString("#.####")}° ,  {Longitude.ToString("#.####")}°";
        }
    }
}
