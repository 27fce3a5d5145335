using System.Data;
using System.IO;
using System.Reflection;
using TorlevikApi;
using TorlevikIni;

namespace RemoteFidelService
{
	// The settings in the INI file beside the exe, in the section named after the exe as Program names the service
	internal static class DbConnectionInfo
	{
		private static readonly string ExePath = Assembly.GetExecutingAssembly().Location;
		internal static readonly IniFile Configuration = new IniFile(Path.ChangeExtension(ExePath, "ini"));
		internal static readonly string Section = Api.JustStem(ExePath);

		internal static string ConnectionString
		{
			get
			{
				return Configuration.IniReadValue(Section, StringTable.Get(601));
			}
		}

		// whether the table has a column of that name
		internal static bool CheckColumn(DataColumn column, DataTable table)
		{
			return table.Columns.Contains(column.ColumnName);
		}
	}
}
