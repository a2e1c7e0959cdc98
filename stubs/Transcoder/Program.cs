// Stand-in for the background transcoding service, another program that can't be had here; written from what the
// site reads and writes in TR_FILE. For image files only (Type 1, an extension System.Drawing reads) whose row waits
// (Treat 0, TreatRemark "已保存" after an upload, "等待左旋转"/"等待右旋转" after Resource.TurnLeft/TurnRight), it:
//   - turns the stored file a quarter left or right when asked,
//   - writes a JPG preview beside the file, <Extension>/pre_<guid>.jpg relative to the storage's Path (column Preview),
//   - writes a JPG thumbnail Data/Thumb/thu_<guid>.jpg relative to the web root (column Thumb),
//   - sets Width and Height (the image's own size), Last, and marks the row done: Treat 1, TreatRemark "处理完成"
//     (Treat 2, "处理失败" when the image can't be read). While it works the row says "正在处理..".
// Other file types are left alone.
// Usage: mono Transcoder.exe WEBROOT [--once] [--every SECONDS]   (the database is the one WEBROOT/Data/Config/App.Config names)
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Mono.Data.Sqlite;

public static class Transcoder
{
    private const int PreviewSize = 1024, ThumbSize = 120;

    public static int Main(string[] args)
    {
        if (args.Length < 1) { Console.Error.WriteLine("usage: mono Transcoder.exe WEBROOT [--once] [--every SECONDS]"); return 2; }
        string root = Path.GetFullPath(args[0]);
        bool once = args.Contains("--once");
        int every = 5;
        int at = Array.IndexOf(args, "--every");
        if (at > 0 && at + 1 < args.Length) every = int.Parse(args[at + 1]);
        while (true)
        {
            try { Pass(root); }
            catch (Exception e) { Console.Error.WriteLine("transcoder: " + e.Message); if (once) return 1; }
            if (once) return 0;
            Thread.Sleep(every * 1000);
        }
    }

    private static string ConnectionString(string root)
    {
        string value = XDocument.Load(Path.Combine(root, "Data", "Config", "App.Config")).Descendants("add")
            .Where(a => (string)a.Attribute("key") == "ConnectionString").Select(a => (string)a.Attribute("value")).First();
        var builder = new System.Data.Common.DbConnectionStringBuilder { ConnectionString = value };
        string file = Convert.ToString(builder["Data Source"]).Replace('\\', '/');
        if (!Path.IsPathRooted(file)) file = Path.Combine(root, file);
        builder["Data Source"] = file;
        // As the site opens it (SXCL's SqlProvider): Open sets the journal mode, WAL lets readers and a writer meet.
        builder["Journal Mode"] = "WAL";
        return builder.ConnectionString;
    }

    /// <summary>One pass over the waiting image rows.</summary>
    public static void Pass(string root)
    {
        string connectionString = ConnectionString(root);
        if (!File.Exists(Convert.ToString(new System.Data.Common.DbConnectionStringBuilder { ConnectionString = connectionString }["Data Source"]))) return;
        using (var connection = new SqliteConnection(connectionString))
        {
            connection.Open();
            Execute(connection, "PRAGMA busy_timeout=5000");
            var rows = new List<Dictionary<string, object>>();
            using (var command = connection.CreateCommand())
            {
                command.CommandText = "Select f.FileId, f.FileName, f.Extension, f.TreatRemark, f.Preview, f.Thumb, s.Path From TR_FILE f Join TR_STORAGE s On s.StorageId=f.StorageId"
                    + " Where f.Treat=0 And f.Type=1 And f.TreatRemark In ('已保存','等待左旋转','等待右旋转') And f.Extension In ('JPG','JPEG','PNG','GIF','BMP','TIF','TIFF')";
                using (var reader = command.ExecuteReader())
                    while (reader.Read())
                    {
                        var row = new Dictionary<string, object>();
                        for (int i = 0; i < reader.FieldCount; i++) row[reader.GetName(i)] = reader.IsDBNull(i) ? "" : reader.GetValue(i);
                        rows.Add(row);
                    }
            }
            foreach (var row in rows) Treat(connection, root, row);
        }
    }

    private static void Treat(SqliteConnection connection, string root, Dictionary<string, object> row)
    {
        long id = Convert.ToInt64(row["FileId"]);
        string remark = Convert.ToString(row["TreatRemark"]);
        if (Execute(connection, "Update TR_FILE Set TreatRemark='正在处理..' Where FileId=@p0 And Treat=0 And TreatRemark=@p1", id, remark) == 0) return;
        try
        {
            string storage = Convert.ToString(row["Path"]);
            if (!Path.IsPathRooted(storage.Replace('\\', '/'))) storage = Path.Combine(root, storage);
            string fileName = Convert.ToString(row["FileName"]);
            string extension = Convert.ToString(row["Extension"]).ToUpperInvariant();
            string file = Local(storage, fileName);
            string guid = Path.GetFileNameWithoutExtension(fileName.Replace('\\', '/'));
            string preview = Convert.ToString(row["Preview"]), thumb = Convert.ToString(row["Thumb"]);
            if (preview.Length == 0) preview = extension + "/pre_" + guid + ".jpg";
            if (thumb.Length == 0) thumb = "Data/Thumb/thu_" + guid + ".jpg";
            int width, height;
            using (var image = (Bitmap)Image.FromStream(new MemoryStream(File.ReadAllBytes(file))))
            {
                if (remark != "已保存")
                {
                    image.RotateFlip(remark == "等待左旋转" ? RotateFlipType.Rotate270FlipNone : RotateFlipType.Rotate90FlipNone);
                    string turned = file + ".turn";
                    image.Save(turned, Format(extension));
                    File.Copy(turned, file, true);
                    File.Delete(turned);
                }
                width = image.Width; height = image.Height;
                SaveJpg(image, Local(storage, preview), PreviewSize);
                SaveJpg(image, Local(root, thumb), ThumbSize);
            }
            Execute(connection, "Update TR_FILE Set Treat=1,TreatRemark='处理完成',Preview=@p1,Thumb=@p2,Width=@p3,Height=@p4,Length=@p5,Last=datetime('now','localtime') Where FileId=@p0",
                id, preview, thumb, width, height, new FileInfo(file).Length);
        }
        catch (Exception e)
        {
            Console.Error.WriteLine("transcoder: file " + id + ": " + e.Message);
            Execute(connection, "Update TR_FILE Set Treat=2,TreatRemark='处理失败' Where FileId=@p0", id);
        }
    }

    private static string Local(string basePath, string relative)
    {
        return Path.Combine(basePath.Replace('\\', '/'), relative.Replace('\\', '/').TrimStart('/'));
    }

    private static ImageFormat Format(string extension)
    {
        switch (extension)
        {
            case "PNG": return ImageFormat.Png;
            case "GIF": return ImageFormat.Gif;
            case "BMP": return ImageFormat.Bmp;
            case "TIF": case "TIFF": return ImageFormat.Tiff;
            default: return ImageFormat.Jpeg;
        }
    }

    /// <summary>Saves the image as a JPG that fits in size × size (never enlarged), on white.</summary>
    private static void SaveJpg(Image image, string path, int size)
    {
        double scale = Math.Min(1.0, Math.Min((double)size / image.Width, (double)size / image.Height));
        int w = Math.Max(1, (int)Math.Round(image.Width * scale)), h = Math.Max(1, (int)Math.Round(image.Height * scale));
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        using (var bitmap = new Bitmap(w, h))
        {
            using (var g = Graphics.FromImage(bitmap))
            {
                g.Clear(Color.White);
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.DrawImage(image, 0, 0, w, h);
            }
            bitmap.Save(path, ImageFormat.Jpeg);
        }
    }

    private static int Execute(SqliteConnection connection, string sql, params object[] values)
    {
        using (var command = connection.CreateCommand())
        {
            command.CommandText = sql;
            for (int i = 0; i < values.Length; i++) command.Parameters.AddWithValue("@p" + i, values[i]);
            return command.ExecuteNonQuery();
        }
    }
}
