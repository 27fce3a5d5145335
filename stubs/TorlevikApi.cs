// Stand-in for the TorlevikApi library: the text, hash and SQL Server helpers that the service calls.

using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace TorlevikApi
{
    public static class Api
    {
        // The message of the last failed Zselect.
        public static string LastError = "";

        // The file name of path without its folder or extension.
        public static string JustStem(string path)
        {
            return Path.GetFileNameWithoutExtension(path);
        }

        // A new array holding the items of array and then text.
        public static string[] StringArrayAdd(string[] array, string text)
        {
            string[] result = new string[array.Length + 1];
            array.CopyTo(result, 0);
            result[array.Length] = text;
            return result;
        }

        // The UTF-8 text that the base64 text holds, "" when it isn't base64.
        public static string DecodeFrom64(string text)
        {
            try
            {
                return Encoding.UTF8.GetString(Convert.FromBase64String(text));
            }
            catch
            {
                return "";
            }
        }

        // What stands between the first begin and the end after it, "" when either is not there.
        public static string StrExtract(string text, string begin, string end)
        {
            int start = text.IndexOf(begin, StringComparison.Ordinal);
            if(start < 0) return "";
            start += begin.Length;

            int stop = text.IndexOf(end, start, StringComparison.Ordinal);
            if(stop < 0) return "";
            return text.Substring(start, stop - start);
        }

        // The SHA-1 hash of the UTF-8 text, in lower-case hex.
        public static string Xsha1(string text)
        {
            using(SHA1 sha1 = SHA1.Create())
            {
                StringBuilder hex = new StringBuilder();
                foreach(byte b in sha1.ComputeHash(Encoding.UTF8.GetBytes(text)))
                {
                    hex.Append(b.ToString("x2"));
                }
                return hex.ToString();
            }
        }

        public static string Iif(bool condition, string whenTrue, string whenFalse)
        {
            return condition ? whenTrue : whenFalse;
        }

        // Runs the select with its parameters; the rows it gives, or null with the message in LastError.
        public static DataSet Zselect(string connectionString, string sql, params TorlevikSqlParam[] parameters)
        {
            TorlevikSqlConnection connection = new TorlevikSqlConnection(connectionString);
            if(connection.Connection == null || connection.Connection.State != ConnectionState.Open)
            {
                LastError = connection.LastError;
                return null;
            }

            try
            {
                SqlCommand command = new SqlCommand(sql, connection.Connection);
                foreach(TorlevikSqlParam parameter in parameters)
                {
                    command.Parameters.Add(parameter.Name, parameter.Type).Value = parameter.Value;
                }

                DataSet result = new DataSet();
                new SqlDataAdapter(command).Fill(result);
                return result;
            }
            catch(Exception ex)
            {
                LastError = ex.Message;
                return null;
            }
            finally
            {
                connection.Connection.Close();
            }
        }
    }

    // A parameter that Zselect adds to its command.
    public class TorlevikSqlParam
    {
        internal readonly string Name;
        internal readonly object Value;
        internal readonly SqlDbType Type;

        public TorlevikSqlParam(string name, object value, SqlDbType type)
        {
            Name = name;
            Value = value;
            Type = type;
        }
    }

    // A SQL Server connection opened when it is made; LastError tells why it isn't open.
    public class TorlevikSqlConnection
    {
        public SqlConnection Connection;
        public string LastError = "";

        public TorlevikSqlConnection(string connectionString)
        {
            try
            {
                Connection = new SqlConnection(connectionString);
                Connection.Open();
            }
            catch(Exception ex)
            {
                LastError = ex.Message;
            }
        }
    }
}
