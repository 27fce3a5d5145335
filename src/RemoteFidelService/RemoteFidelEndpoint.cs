/*
 * Serves remote calls that read or write one database record identified by a code. Each request is
 * decrypted, then a code, a timestamp and a hash are extracted from it. The timestamp must lie
 * within five minutes of the server clock, and the hash must equal Api.Xsha1 of the code, a fixed
 * string and the timestamp. ReadData returns the matching rows as XML with schema. WriteData
 * parses a record from XML and builds a command from the columns the target table also has. Errors
 * are returned as strings.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using TorlevikApi;
using TorlevikCryptorEngine;

// A class to implement the interface
namespace RemoteFidelService
{
	internal class RemoteFidelEndpoint: System.MarshalByRefObject, LordaRex.IRemoteFidel
	{
		// CryptorEngine's key is shared by all the calls that the singleton serves at once
		private static readonly object CryptorLock = new object();

		// how far a request's timestamp may lie from the server's clock
		private static readonly TimeSpan RequestLifetime = TimeSpan.FromMinutes(5);

		// Constructor
		public RemoteFidelEndpoint()
		{
		}

		// Obtain a lifetime lease
		public override object InitializeLifetimeService()
		{
			return null; // lease never expires
		}

		// The remote method that returns the server version
		public string GetServerVersion()
		{
			return StringTable.Get(1201);
		}

		public string ReadData(string receive)
		{
			// The decoded text serves only to reject an empty result; the decryption below works
			// on the received string itself.
			string request = Api.DecodeFrom64(receive);

			if(request == "")
			{
				return StringTable.Get(1208);
			}

			// The shared key is set and reset inside one lock, so concurrent calls never decrypt
			// with a key that changed midway.
			lock(CryptorLock)
			{
				CryptorEngine.SecurityKey = StringTable.Get(1285);
				request = CryptorEngine.Decrypt(receive, false);
				CryptorEngine.SecurityKey = "";
			}

			string code = Api.StrExtract(request, StringTable.Get(1334), StringTable.Get(1351));
			string timestamp = Api.StrExtract(request, StringTable.Get(1370), StringTable.Get(1393));

			try
			{
				DateTime parsedTimestamp = DateTime.ParseExact(timestamp, StringTable.Get(1418), null);
				// Duration() makes the gap absolute: a timestamp 7 minutes behind or 7 minutes
				// ahead gives 7 > 5 and is rejected, while a gap of 4 minutes passes.
				if((DateTime.Now - parsedTimestamp).Duration() > RequestLifetime)
				{
					return StringTable.Get(1457);  // too old or too new: a request sent again
				}
			}
			catch   // the timestamp is invalid
			{
				return StringTable.Get(1457);
			}

			// The hash covers only the code and the timestamp, so changing either one without
			// recomputing the hash fails here.
			if(Api.StrExtract(request, StringTable.Get(1500), StringTable.Get(1511)) != Api.Xsha1(code + StringTable.Get(1524) + timestamp))
			{
				return StringTable.Get(1529);  // bad or altered request string
			}

			if(code == "")
			{
				return StringTable.Get(1590);
			}

			// The code is passed as a Char SQL parameter rather than spliced into the query. A
			// null result means the query failed, and Api.LastError is appended.
			DataSet result = Api.Zselect(DbConnectionInfo.ConnectionString, StringTable.Get(1631), new TorlevikSqlParam(StringTable.Get(1746), code, SqlDbType.Char));

			if(result == null)
			{
				return StringTable.Get(1761) + Api.LastError;
			}
            
            // estrai l'xml rappresentante la select
            string xml;

			// Zero matching rows return a fixed string instead of XML.
			if(result.Tables[0].Rows.Count == 0)
			{
				xml = StringTable.Get(1828);
			}
			else
			{
				StringWriter stringWriter = new StringWriter();
				try
				{
					result.Tables[0].WriteXml(stringWriter, XmlWriteMode.WriteSchema);
					xml = stringWriter.ToString();
				}
				finally
				{
					stringWriter.Dispose();
				}
			}

			return xml;
		}

		// The remote method that writes the received record to the database
		public string WriteData(string receive)
		{
			string request = Api.DecodeFrom64(receive);

			if(request == "")
			{
				return StringTable.Get(1839);  // bad request string
			}

			lock(CryptorLock)
			{
				CryptorEngine.SecurityKey = StringTable.Get(1285);
				request = CryptorEngine.Decrypt(receive, false);
				CryptorEngine.SecurityKey = "";
			}

			// estrae i campi dalla sessione
			string code = Api.StrExtract(request, StringTable.Get(1334), StringTable.Get(1351));
			string timestamp = Api.StrExtract(request, StringTable.Get(1370), StringTable.Get(1393));
			string recordXml = Api.StrExtract(request, StringTable.Get(1918), StringTable.Get(1937));

			try
			{
				DateTime parsedTimestamp = DateTime.ParseExact(timestamp, StringTable.Get(1418), null);
				if((DateTime.Now - parsedTimestamp).Duration() > RequestLifetime)
				{
					return StringTable.Get(1457);  // too old or too new: a request sent again
				}
			}
			catch
			{
				return StringTable.Get(1457);
			}

			if(Api.StrExtract(request, StringTable.Get(1500), StringTable.Get(1511)) != Api.Xsha1(code + StringTable.Get(1524) + timestamp))
			{
				return StringTable.Get(1529);  // bad or altered request string
			}

			if(code == "")
			{
				return StringTable.Get(1590);
			}

			// recupera il record contenente i dati da inviare
			StringReader stringReader = new StringReader(recordXml);
			DataSet dataSet = new DataSet();
			try
			{
				dataSet.ReadXml(stringReader);
			}
			catch(Exception ex)
			{
				return StringTable.Get(1958) + ex.Message;
			}
			finally
			{
				stringReader.Dispose();
			}

			if(dataSet.Tables.Count == 0 || dataSet.Tables[0].Rows.Count == 0)
			{
				return StringTable.Get(2031);
			}

			// This query is used only for its column layout: CheckColumn tests each incoming
			// column against its first table.
			DataSet target = Api.Zselect(DbConnectionInfo.ConnectionString, StringTable.Get(2100));

			if(target == null)
			{
				return StringTable.Get(2193) + Api.LastError;
			}

			if(target.Tables.Count == 0)
			{
				return StringTable.Get(2272);
			}

			string command = "";

			command += StringTable.Get(2412);
			command += StringTable.Get(2564);

			string fields = "";

			foreach(DataColumn dc in dataSet.Tables[0].Columns)
			{
				// A column is dropped if its upper-cased name equals one string-table entry or if
				// CheckColumn rejects it against the target.
				if(dc.ColumnName.ToUpper() == StringTable.Get(2681)) continue;
				if(!DbConnectionInfo.CheckColumn(dc, target.Tables[0])) continue;

				if(dc.DataType == typeof(string))
				{
					// Each branch appends the column name, a separator, the value formatted for
					// its type and a closing piece. Strings get one substring replaced, booleans
					// become one of two fixed strings and dates use a fixed pattern. Only row 0 is
					// read, so any further rows are ignored.
					fields = fields + dc.ColumnName + StringTable.Get(2694) + dataSet.Tables[0].Rows[0][dc.ColumnName].ToString().Replace(StringTable.Get(2699), StringTable.Get(2702)) + StringTable.Get(2707);
				}
				else if(dc.DataType == typeof(bool))
				{
					fields = fields + dc.ColumnName + StringTable.Get(2712) + Api.Iif(Convert.ToBoolean(dataSet.Tables[0].Rows[0][dc.ColumnName]), StringTable.Get(2715), StringTable.Get(2718)) + StringTable.Get(2721);
				}
				else if(dc.DataType == typeof(int) || dc.DataType == typeof(Int64) ||
						dc.DataType == typeof(Double) || dc.DataType == typeof(Single) || dc.DataType == typeof(Decimal))
				{
					fields = fields + dc.ColumnName + StringTable.Get(2712) + dataSet.Tables[0].Rows[0][dc.ColumnName].ToString().Replace(StringTable.Get(2721), StringTable.Get(267)) + StringTable.Get(2721);
				}
				else if(dc.DataType == typeof(DateTime))
				{
					fields = fields + dc.ColumnName + StringTable.Get(2694) + Convert.ToDateTime(dataSet.Tables[0].Rows[0][dc.ColumnName]).ToString(StringTable.Get(2724)) + StringTable.Get(2707);
				}
				else
				{
					// Columns of any other type are left out of the command and only logged to the
					// console.
					Console.WriteLine(StringTable.Get(2763) + dc.DataType.ToString());
				}
			}

			if(fields != "")
			{
				// With no usable fields the command keeps only its two fixed parts. Otherwise the
				// last character of the accumulated fields is dropped before they are wrapped in.
				command = command + StringTable.Get(2794) + fields.Substring(0, fields.Length - 1) + StringTable.Get(2845);
			}

			// esegue la connessione
			TorlevikSqlConnection connection = new TorlevikSqlConnection(DbConnectionInfo.ConnectionString);

			// If the connection is null or not open, the call returns the connection's error text
			// without running the command.
			if(connection.Connection == null || connection.Connection.State != ConnectionState.Open)
			{
				return StringTable.Get(2894) + connection.LastError;
			}

			// inserisce il record
			SqlCommand sqlCommand = new SqlCommand(command, connection.Connection);
			// Only the code goes in as a parameter; the field values are already part of the
			// command text.
			sqlCommand.Parameters.Add(StringTable.Get(1746), SqlDbType.Char).Value = code;

			try
			{
				sqlCommand.ExecuteNonQuery();
			}
			catch(SqlException ex)
			{
				return StringTable.Get(2947) + ex.Message;
			}
			catch(Exception ex)
			{
				return StringTable.Get(2947) + ex.Message;
			}
			finally
			{
				connection.Connection.Close();
			}

			return StringTable.Get(3020);
		}
	}
}
