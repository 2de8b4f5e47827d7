/*
 * Talks to the timesheet server over HTTP. It downloads projects with their client, timesheets and
 * entries, and service reports with materials and pictures, and it uploads single records. The
 * synchronous reads each build a WebClient, send the device id in a "device-id" header, decode the
 * body as UTF-8, and treat any body containing "ErrorCode" as a failure that yields null.
 * GetProjects fans out into GetProjectClient, GetTimeSheets (which calls GetTimesheetEntries) and
 * GetServiceReports (which calls GetMaterials and GetTimesheetPictures), so one call makes many
 * requests. Uploads go through JsonService callbacks, and the caller blocks by polling a flag;
 * picture files arrive on disk in the background.
 */
namespace ServiceTimesheet.App.Native.Providers
{
    using Models;
    using Newtonsoft.Json;
    using ServiceTimesheet.App.Native.Activities;
    using ServiceTimesheet.App.Native.Services;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Net;
    using System.Text;
    using System.Threading;

    public static class RestProvider
    {
        #region Picture

        /// <summary>
        /// Write big and small pictures to phone
        /// </summary>
        /// <param name="model">Picture details</param>
        /// <returns>Files path</returns>
        public static TimesheetPicture DownloadTimesheetPicture(TimesheetPicture model)
        {
            // Returns null without touching disk when there is no model or no remote FilePath.
            // Otherwise it sets the two local paths on the same model object it was given and
            // returns that object.
            if (model == null || string.IsNullOrEmpty(model.FilePath)) return null;

            // The extension is whatever follows the last dot of FilePath: with Id 42 and a path
            // ending "photo.jpg", the names become "42.jpg" and "42_thumbnail.jpg". A FilePath
            // with no dot splits into a single part, so the whole path is used as the extension.
            var pathParts = model.FilePath.Split('.');
            string fileName = $"{ model.Id}.{ pathParts[pathParts.Length - 1]}";
            string thumbnailName = $"{ model.Id}_thumbnail.{ pathParts[pathParts.Length - 1]}";

            //make local path name
            var folder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments);
            // Both files go into the MyDocuments folder under names built from Id, so downloading
            // the same picture again overwrites the earlier files.
            model.FileLocalPath = System.IO.Path.Combine(folder, fileName);
            model.FileLocalThumbnailPath = System.IO.Path.Combine(folder, thumbnailName);

            // first get thumnail
            using (WebClient wc = new WebClient())
            {
                // This handler runs after the method has returned. A failed or cancelled download
                // writes no thumbnail.
                wc.DownloadDataCompleted += (s, e) =>
                {
                    if (e.Error != null || e.Cancelled) return;
                    byte[] bytes = e.Result;

                    // Any earlier thumbnail is removed before the new bytes are written.
                    if (File.Exists(model.FileLocalThumbnailPath))
                        File.Delete(model.FileLocalThumbnailPath);

                    File.WriteAllBytes(model.FileLocalThumbnailPath, bytes);
                };
                // This only starts the download and does not wait for it. ThumbnailFilePath must
                // parse as a URI, or the Uri constructor throws here, before the full-size
                // download starts.
                wc.DownloadDataAsync(new Uri(model.ThumbnailFilePath));
            }

            using (WebClient wc = new WebClient())
            {
                wc.DownloadDataCompleted += (s, e) =>
                {
                    try
                    {
                        // Reading e.Result after a failed or cancelled download throws; the catch
                        // below logs that, and no file is written.
                        byte[] bytes = e.Result;

                        if (File.Exists(model.FileLocalPath))
                            File.Delete(model.FileLocalPath);

                        // The downloaded bytes are decoded to a bitmap, passed through ResizeImage
                        // with 640 by 640 and written out as PNG. All three objects are disposed
                        // when the block ends.
                        using (var decoded = Android.Graphics.BitmapFactory.DecodeByteArray(bytes, 0, bytes.Length))
                        using (var image = TimeSheetPictureActivity.ResizeImage(decoded, 640, 640))
                        using (var fs = new FileStream(model.FileLocalPath, FileMode.Create))
                        {
                            // Android ignores the quality argument for PNG because the format is
                            // lossless.
                            image.Compress(Android.Graphics.Bitmap.CompressFormat.Png, 100, fs);//quality
                        }
                    }
                    catch (Exception ex)
                    {
                        // Decode and file errors are only logged; the caller already holds the
                        // model with its local path set.
                        Debug.WriteLine(ex, "ReST Error - DownloadTimesheetPicture");
                    }
                };
                wc.DownloadDataAsync(new Uri(model.FilePath));
            }

            // The model is returned as soon as both downloads have started, so its local paths may
            // point to files that do not exist yet.
            return model;
        }

        #endregion

        #region Projects

        /// <summary>
        /// Get all projects from server
        /// </summary>
        /// <param name="ErrorMessage">Error to show if any</param>
        /// <returns>Projects</returns>
        public static List<Project> GetProjects(out string ErrorMessage)
        {
            // ErrorMessage collects the errors of the client and timesheet lookups, each prefixed
            // by "\r\n", while the project list is still returned, so callers should check both.
            // For example, if one client lookup fails with "E", the result is the full list and
            // ErrorMessage is "\r\nE".
            ErrorMessage = string.Empty;
            try
            {
                using WebClient wc = new WebClient();

                // Each Url property already begins with BaseUrl, so the request address is
                // absolute and WebClient does not combine it with BaseAddress.
                wc.BaseAddress = SettingsProvider.Urls.BaseUrl;
                wc.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";

                wc.Headers["device-id"] = HardwareProvider.Default.DeviceId;
                byte[] response = wc.DownloadData(SettingsProvider.Urls.ProjectsUrl);
                string result = Encoding.UTF8.GetString(response);

                // The failure test is a plain substring match, so the whole response body, not a
                // parsed message, becomes ErrorMessage.
                if (result.Contains("ErrorCode"))
                {
                    ErrorMessage = result;
                    System.Diagnostics.Debug.WriteLine(ErrorMessage, "ReST Error - GetProjects");
                    return null;
                }

                // A body of "null" deserializes to null, which makes the loop below throw; the
                // catch then turns that into a null result with the exception text.
                List<Project> projects = JsonConvert.DeserializeObject<List<Project>>(result);

                foreach (var project in projects)
                {
                    //make sure we get the client
                    project.Client = GetProjectClient(project.ClientId, out string errors);

                    if (!string.IsNullOrEmpty(errors))
                    {
                        ErrorMessage += "\r\n" + errors;
                        errors = string.Empty;
                    }

                    //make sure we get the Timesheets (for the project)
                    project.Timesheets = GetTimeSheets(project.Id, out errors);
                    if (!string.IsNullOrEmpty(errors))
                    {
                        ErrorMessage += "\r\n" + errors;
                        errors = string.Empty;
                    }

                    //make sure we get the ServiceReports (for the project)
                    project.ServiceReports = GetServiceReports(project.Id);
                }

                // Service report failures never reach ErrorMessage, because GetServiceReports only
                // logs them and returns null.
                return projects;
            }
            catch (Exception e)
            {
                // Any exception, including one thrown partway through the loop, discards the
                // projects already filled and replaces the collected messages with this one.
                ErrorMessage = e.Message;
                System.Diagnostics.Debug.WriteLine(e.Message, "ReST Error - - GetProjects");
                return null;
            }
        }
        #endregion

        #region ServiceReport
        /// <summary>
        /// Post service report materials
        /// </summary>
        /// <param name="model">Data to send</param>
        /// <returns>Service Report Materials with id</returns>
        internal static Materials Post(Materials model)
        {
            // Blocks the caller until a callback fires or one minute passes. The deadline is
            // UtcNow plus one minute, expressed in ticks, and the loop checks it every 10 ms.
            bool isDone = false;

            var now = DateTime.UtcNow;
            now = now.AddMinutes(1);
            long to = now.Ticks;

            JsonService service = new JsonService();
            service.Post<Materials>(SettingsProvider.Urls.ServiceReportMaterials, JsonConvert.SerializeObject(model),
                response =>
                {
                    isDone = true;
                    // On success the server's response replaces the argument, so the returned
                    // object carries whatever the server sent back, such as its id.
                    model = response;
                },
                error =>
                {
                    System.Diagnostics.Debug.WriteLine(error.Message, "ReST Error - Post(ServiceReport model)");
                    isDone = true;
                    model = null;
                });

            while (!isDone)
            {
                now = DateTime.UtcNow;
                // Once the deadline passes, the loop stops without a callback. The method then
                // returns model as it stands, which is still the object passed in unless a
                // callback has replaced it by then.
                if (now.Ticks > to)
                {
                    System.Diagnostics.Debug.WriteLine("Timeout Exceeded", "ReST Error - Post(ServiceReport model)");
                    isDone = true;
                }

                Thread.Sleep(10);
            }

            return model;
        }

        /// <summary>
        /// Post service report
        /// </summary>
        /// <param name="model">Data to send</param>
        /// <returns>Service Report with id</returns>
        internal static ServiceReport Post(ServiceReport model)
        {
            // Returns whatever PostDirect yields for the serialized report, replacing the
            // argument. Unlike the other Post overloads, there is no callback or polling here.
            JsonService service = new JsonService();
            model = service.PostDirect<ServiceReport>(SettingsProvider.Urls.ServiceReportUrl, JsonConvert.SerializeObject(model));
            return model;
        }
        #endregion

        #region Timesheets
        /// <summary>
        /// Same shape as Post(Materials), but posts to the timesheet endpoint. It returns the
        /// server's timesheet on success, null on error, or the original object when the one-minute
        /// deadline passes.
        /// </summary>
        internal static Timesheet Post(Timesheet model)
        {
            bool isDone = false;

            var now = DateTime.UtcNow;
            now = now.AddMinutes(1);
            long to = now.Ticks;

            JsonService service = new JsonService();
            service.Post<Timesheet>(SettingsProvider.Urls.TimeSheetUrl, JsonConvert.SerializeObject(model),
                response =>
                {
                    isDone = true;
                    model = response;
                },
                error =>
                {
                    System.Diagnostics.Debug.WriteLine(error.Message, "ReST Error - Post(Timesheet model)");
                    isDone = true;
                    model = null;
                });

            while (!isDone)
            {
                now = DateTime.UtcNow;
                if (now.Ticks > to)
                {
                    System.Diagnostics.Debug.WriteLine("Timeout Exceeded", "ReST Error - Post(Timesheet model)");
                    isDone = true;
                }

                Thread.Sleep(10);
            }

            return model;
        }

        /// <summary>
        /// Posts one entry and waits with no deadline, so the loop ends only once the success or
        /// error callback sets isDone.
        /// </summary>
        internal static TimesheetEntry Post(TimesheetEntry model)
        {
            bool isDone = false;
            JsonService service = new JsonService();
            service.Post<TimesheetEntry>(SettingsProvider.Urls.TimeSheetEntryUrl, JsonConvert.SerializeObject(model),
                response =>
                {
                    isDone = true;
                    model = response;
                },
                error =>
                {
                    System.Diagnostics.Debug.WriteLine(error.Message, "ReST Error - Post(TimesheetEntry model)");
                    isDone = true;
                    model = null;
                });

            while (!isDone)
            {
                System.Threading.Thread.Sleep(10);
            }

            return model;
        }
        /// <summary>
        /// Asks the server to delete a picture by sending a GET with requestType=delete; for id 7
        /// the address is TimeSheetPictureUrl plus "/7?requestType=delete". Ids of zero or less
        /// send nothing. Both the result and any error are ignored, so the caller learns nothing
        /// about the outcome.
        /// </summary>
        internal static void DeletePicture(int id)
        {
            if (id > 0)
            {
                JsonService service = new JsonService();
                service.Get<string>($"{SettingsProvider.Urls.TimeSheetPictureUrl}/{id}?requestType=delete",
                    response => { },
                    error => { });
            }
        }
        /// <summary>
        /// Posts a picture and waits, with no deadline, until a callback runs.
        /// </summary>
        internal static TimesheetPicture Post(TimesheetPicture model)
        {
            bool isDone = false;
            JsonService service = new JsonService();

            // The device-side ids are copied out first because the success callback replaces model
            // with the server's object.
            int localId = model.LocalId;
            int? localTimesheetId = model.LocalTimesheetId;
            int? localServiceReportId = model.LocalServiceReportId;

            service.Post<TimesheetPicture>(SettingsProvider.Urls.TimeSheetPictureUrl, JsonConvert.SerializeObject(model),
                response =>
                {
                    isDone = true;
                    model = response;
                },
                error =>
                {
                    System.Diagnostics.Debug.WriteLine(error.Message, "ReST Error - Post(TimesheetPicture model)");
                    isDone = true;
                    model = null;
                });

            while (!isDone)
            {
                System.Threading.Thread.Sleep(10);
            }

            // They are written back onto the server's picture so the returned object still links
            // to the local timesheet and service report. On error null is returned and nothing is
            // restored.
            if (model != null)
            {
                model.LocalId = localId;
                model.LocalTimesheetId = localTimesheetId;
                model.LocalServiceReportId = localServiceReportId;
            }

            return model;
        }
        #endregion

        #region Client
        /// <summary>
        /// Get project client
        /// </summary>
        /// <param name="clientId">Client Id</param>
        /// <param name="ErrorMessage">Error to show if any</param>
        /// <returns>Client</returns>
        internal static Client GetProjectClient(int clientId, out string ErrorMessage)
        {
            // Fetches one client from ClientUrl/{clientId}. An "ErrorCode" body is returned as
            // ErrorMessage without logging, while an exception is both logged and returned.
            ErrorMessage = string.Empty;

            try
            {
                using WebClient wc = new WebClient();

                wc.BaseAddress = SettingsProvider.Urls.BaseUrl;
                wc.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";

                wc.Headers["device-id"] = HardwareProvider.Default.DeviceId;
                byte[] response = wc.DownloadData($"{SettingsProvider.Urls.ClientUrl}/{clientId}");
                string result = Encoding.UTF8.GetString(response);

                if (result.Contains("ErrorCode"))
                {
                    ErrorMessage = result;
                    return null;
                }

                Client client = JsonConvert.DeserializeObject<Client>(result);
                return client;
            }
            catch (Exception e)
            {
                ErrorMessage = e.Message;
                Debug.WriteLine(e.Message, "ReST Error - GetProjectClient");
                return null;
            }
        }

        /// <summary>
        /// Fetches the full client list, replacing the list created first with the deserialized
        /// one. An error body, an exception or a body of "null" all give null, and no message is
        /// passed back.
        /// </summary>
        internal static List<Client> GetAllClients()
        {
            List<Client> clients = new List<Client>();
            try
            {
                using WebClient wc = new WebClient();

                wc.BaseAddress = SettingsProvider.Urls.BaseUrl;
                wc.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";

                wc.Headers["device-id"] = HardwareProvider.Default.DeviceId;
                byte[] response = wc.DownloadData(SettingsProvider.Urls.ClientUrl);
                string result = Encoding.UTF8.GetString(response);

                if (result.Contains("ErrorCode"))
                {
                    return null;
                }

                clients = JsonConvert.DeserializeObject<List<Client>>(result);
                return clients;
            }
            catch (Exception e)
            {
                Debug.WriteLine(e.Message, "ReST Error - GetProjectClient");
                return null;
            }
        }
        #endregion

        #region ServiceReports

        /// <summary>
        /// Get ServiceReports for given project
        /// </summary>
        /// <param name="projectId">Project id</param>
        /// <returns>List of service reports</returns>
        public static List<ServiceReport> GetServiceReports(int projectId)
        {
            // This ErrorMessage is a local used only for logging; callers see only the list or
            // null.
            string ErrorMessage = string.Empty;
            try
            {
                using WebClient wc = new WebClient();

                wc.BaseAddress = SettingsProvider.Urls.BaseUrl;
                wc.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";

                wc.Headers["device-id"] = HardwareProvider.Default.DeviceId;
                // The project id goes in the path, so project 12 gives ServiceReportUrl plus
                // "/12".
                string url = $"{SettingsProvider.Urls.ServiceReportUrl}/{projectId}";
                byte[] response = wc.DownloadData(url);
                string result = Encoding.UTF8.GetString(response);

                if (result.Contains("ErrorCode"))
                {
                    ErrorMessage = result;
                    Debug.WriteLine(ErrorMessage, "ReST Error - GetServiceReports");
                    return null;
                }

                List<ServiceReport> reports = JsonConvert.DeserializeObject<List<ServiceReport>>(result);

                // Materials and pictures are loaded for each report in separate try blocks. A
                // failure for one report leaves that property unset, and the loop moves on to the
                // next report.
                foreach (var report in reports)
                {
                    try
                    {
                        report.Materials = GetMaterials(report.Id);
                    }
                    catch (Exception ex)
                    {
                        Debug.Write(ex, $"GetMaterials({report.Id})");
                    }

                    try
                    {
                        // The picture lookup's error message is discarded, and the downloads it
                        // starts continue in the background.
                        report.TimesheetPicture = GetTimesheetPictures(report.Id, out var ErrorMsg);
                    }
                    catch (Exception ex)
                    {
                        Debug.Write(ex, $"GetPictures({report.Id})");
                    }
                }

                return reports;
            }
            catch (Exception e)
            {
                ErrorMessage = e.Message;
                Debug.WriteLine(e.Message, "ReST Error - - GetProjects");
                return null;
            }
        }

        /// <summary>
        /// Fetches the materials of one service report from
        /// ServiceReportMaterials/{serviceReportId}; an error body or an exception is logged and
        /// gives null.
        /// </summary>
        public static List<Materials> GetMaterials(int serviceReportId)
        {
            string ErrorMessage = string.Empty;
            try
            {
                using WebClient wc = new WebClient();

                wc.BaseAddress = SettingsProvider.Urls.BaseUrl;
                wc.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";

                wc.Headers["device-id"] = HardwareProvider.Default.DeviceId;
                byte[] response = wc.DownloadData($"{SettingsProvider.Urls.ServiceReportMaterials}/{serviceReportId}");

                string result = Encoding.UTF8.GetString(response);
                if (result.Contains("ErrorCode"))
                {
                    ErrorMessage = result;
                    Debug.WriteLine(ErrorMessage, "ReST Error - GetServiceReports");
                    return null;
                }

                List<Materials> materials = JsonConvert.DeserializeObject<List<Materials>>(result);
                return materials;
            }
            catch (Exception e)
            {
                ErrorMessage = e.Message;
                Debug.WriteLine(e.Message, "ReST Error - - GetProjects");
                return null;
            }
        }
        #endregion

        #region Time sheets
        /// <summary>
        /// Get Timesheets for given project
        /// </summary>
        /// <param name="projectId">Project id</param>
        /// <param name="ErrorMessage">Errors</param>
        /// <returns>List of timesheets</returns>
        public static List<Timesheet> GetTimeSheets(int projectId, out string ErrorMessage)
        {
            // Fetches a project's timesheets, then makes one more request per sheet for its
            // entries. Entry errors are appended to ErrorMessage with a "\r\n" prefix while the
            // timesheets are still returned.
            ErrorMessage = string.Empty;
            try
            {
                using WebClient wc = new WebClient();

                wc.BaseAddress = SettingsProvider.Urls.BaseUrl;
                wc.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";

                wc.Headers["device-id"] = HardwareProvider.Default.DeviceId;
                byte[] response = wc.DownloadData($"{SettingsProvider.Urls.TimeSheetUrl}/{projectId}");

                string result = Encoding.UTF8.GetString(response);
                if (result.Contains("ErrorCode"))
                {
                    ErrorMessage = result;
                    return null;
                }

                List<Timesheet> timesheets = JsonConvert.DeserializeObject<List<Timesheet>>(result);
                foreach (var sheet in timesheets)
                {
                    string errors = string.Empty;

                    // Null items in the returned array are skipped rather than failing the whole
                    // list.
                    if (sheet == null) continue;

                    sheet.Entries = GetTimesheetEntries(sheet.Id, out errors);

                    if (!string.IsNullOrEmpty(errors))
                    {
                        ErrorMessage += "\r\n" + errors;
                        errors = string.Empty;
                    }
                }

                return timesheets;
            }
            catch (Exception e)
            {
                ErrorMessage = e.Message;
                Debug.WriteLine(e.Message, "ReST Error - GetTimeSheets");
                return null;
            }
        }

        /// <summary>
        /// Get entries for given timesheet
        /// </summary>
        /// <param name="timesheetId">Timesheet id</param>
        /// <param name="ErrorMessage">Errors</param>
        /// <returns>List of timesheet entries</returns>
        public static List<TimesheetEntry> GetTimesheetEntries(int timesheetId, out string ErrorMessage)
        {
            // Fetches the entries of one timesheet; an error body is returned as ErrorMessage and
            // gives null, without logging.
            ErrorMessage = string.Empty;
            try
            {
                using WebClient wc = new WebClient();

                wc.BaseAddress = SettingsProvider.Urls.BaseUrl;
                wc.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";

                wc.Headers["device-id"] = HardwareProvider.Default.DeviceId;
                byte[] response = wc.DownloadData($"{SettingsProvider.Urls.TimeSheetEntryUrl}/{timesheetId}");

                string result = Encoding.UTF8.GetString(response);
                if (result.Contains("ErrorCode"))
                {
                    ErrorMessage = result;
                    return null;
                }

                List<TimesheetEntry> entries = JsonConvert.DeserializeObject<List<TimesheetEntry>>(result);
                return entries;
            }
            catch (Exception e)
            {
                Debug.WriteLine(e.Message, "ReST Error - GetTimesheetEntries");
                ErrorMessage = e.Message;
                return null;
            }
        }
        #endregion

        /// <summary>
        /// Fetches the pictures of a service report and starts downloading each one's files. An
        /// error body is logged and gives null while ErrorMessage stays empty; an exception sets
        /// ErrorMessage.
        /// </summary>
        public static List<TimesheetPicture> GetTimesheetPictures(int reportId, out string ErrorMessage)
        {
            ErrorMessage = string.Empty;
            try
            {
                using WebClient wc = new WebClient();

                wc.BaseAddress = SettingsProvider.Urls.BaseUrl;
                wc.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";

                wc.Headers["device-id"] = HardwareProvider.Default.DeviceId;
                byte[] response = wc.DownloadData($"{SettingsProvider.Urls.TimeSheetPictureUrl}/{reportId}");

                string result = Encoding.UTF8.GetString(response);
                if (result.Contains("ErrorCode"))
                {
                    System.Diagnostics.Debug.WriteLine(result, "ReST Error - GetTimesheetPictures (ErrorCode) 320");
                    return null;
                }

                List<TimesheetPicture> pictures = JsonConvert.DeserializeObject<List<TimesheetPicture>>(result);

                //get all files to local
                if (pictures != null)
                {
                    foreach (var item in pictures)
                    {
                        if (item == null) continue;

                        // DownloadTimesheetPicture writes the local paths onto item itself and
                        // returns it. It returns null when item has no FilePath, and item then
                        // keeps its own paths.
                        var model = DownloadTimesheetPicture(item);

                        if (model != null)
                        {
                            item.FileLocalPath = model.FileLocalPath;
                            item.FileLocalThumbnailPath = model.FileLocalThumbnailPath;
                        }
                    }
                }

                // The returned pictures already carry their local paths, but the files are written
                // in the background and may not exist yet.
                return pictures;
            }
            catch (Exception e)
            {
                System.Diagnostics.Debug.WriteLine(e.Message, "ReST Error - GetTimesheetPictures 340");
                ErrorMessage = e.Message;
                return null;
            }
        }

        #region Ship

        /// <summary>
        /// Loads all ships without blocking, and callback receives the list. The error handler only
        /// writes a debug line and does not call callback.
        /// </summary>
        public static void GetAllShips(Action<List<Ship>> callback)
        {
            JsonService jsonService = new JsonService();

            jsonService.Get<List<Ship>>(SettingsProvider.Urls.ShipUrl,
              callback,
              e =>
              {
                  Debug.Write(e.Message, "RestProvider - GetAllShips");
              });
        }
        #endregion
        #region Engine
        /// <summary>
        /// Same as GetAllShips, but for the engine list at EngineUrl.
        /// </summary>
        public static void GetAllEngines(Action<List<Engine>> callback)
        {
            JsonService jsonService = new JsonService();

            jsonService.Get<List<Engine>>(SettingsProvider.Urls.EngineUrl,
              callback,
              e =>
              {
                  Debug.Write(e.Message, "RestProvider - GetAllShips");
              });
        }
        #endregion
    }
}
