/*
 * Holds the fixed values the scraper form draws on: table name, status labels, site addresses and
 * limits in CT, the Indonesian messages it shows in one shared Texts instance, and per-user
 * folders in App. Nothing here has behaviour; these are values only.
 */
using System;
using System.IO;

namespace Obsalin.Shared
{
    /// <summary>
    /// Constants
    /// </summary>
    public static class CT
    {
        public const string TABLE_SESSIONS = "scrape_sessions";
        public const string ROLE_ADMIN = "Admin";
        public const string RUNNING = "BERJALAN";
        public const string COMPLETED = "SELESAI";
        public const string PENDING = "MENUNGGU";
        public const string TOOL_CODE = "-AS24LU-";
        public const string WEB_URL = "https://www.autoscout24.lu";
        /// <summary>
        /// Appending a category id to this path, for example 2, gives the listing address ending in
        /// body=2; the all-categories entry maps to an empty id, which leaves body= blank.
        /// </summary>
        public const string LIST_CAT_PATH = WEB_URL + "/lst?atype=C&body=";
        public const int DEFAULT_LIMIT = 100;
        /// <summary>
        /// This is the first key of the form's Categories dictionary, so the Category box, set to
        /// index 0, starts on it.
        /// </summary>
        public const string CATEGORY_ALL = "Semua";
        public const string DRIVER_CLOSED = "DRIVER_CLOSED";
        public const string SESSION_RESET = "SESSION_RESET";
        public const string STOPPING = "Menghentikan...";

        /// <summary>
        /// One instance shared by every caller; its fields are public and writable, so changing a
        /// text here changes it for all readers.
        /// </summary>
        public static readonly Texts Current = new();
    }

    /// <summary>
    /// The texts the form shows
    /// </summary>
    public class Texts
    {
        public string StopByUser = "Dihentikan oleh pengguna";
        public string AddList = "Tambah daftar";
        public string ListName = "Nama daftar";
        public string AddCategory = "Tambah kategori";
        public string CategoryName = "Nama kategori";
        public string CategoryNameMustEmpty = "Nama tidak boleh kosong";
        public string PleaseWaiting = "Mohon tunggu...";
        public string VersionOf = "Versi";
        public string GlobalException = "Terjadi kesalahan";
        public string SessionCheck = "Memeriksa sesi";
        public string ResetStarting = "Mengatur ulang sesi";
        public string ResetCache = "Menghapus cache";
        public string ResetDone = "Selesai";
        public string StartStarting = "Memulai";
        public string DriverDisconnected = "Driver terputus";
        public string DriverClosedByUser = "Browser ditutup oleh pengguna";
        public string GlobalCanceled = "Dibatalkan";
        public string TryingRefresh = "Mencoba memuat ulang";
        public string DeletingProccess = "Menghapus proses";
        public string DeletingDone = "Proses dihapus";
        public string Limit = "Batas";
        public string Category = "Kategori";
        public string CategoryId = "Id kategori";
        public string OpenMonitor = "Membuka monitor";
        public string WrongDriver = "Versi driver tidak cocok";
        public string OpenProgressibleDriver = "Gunakan driver versi";
        public string SessionSaveFail = "Gagal menyimpan sesi";
        public string DatabaseConnecting = "Menghubungkan ke database";
    }

    /// <summary>
    /// Folders of the application
    /// </summary>
    public static class App
    {
        public static readonly string PathApp = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        /// <summary>
        /// Ends with a separator so a file name can be appended by plain string concatenation.
        /// </summary>
        public static readonly string PathSessions = Path.Combine(PathApp, "Obsalin", "Sessions") + Path.DirectorySeparatorChar;
    }
}
