// Until Module7.2.cs (issue B) joins the build: its GetNextLine and issue B's IsCommentLine and
// fgetws, through which the script reads its lines. Delete this file when issue B is merged.
using System.Runtime.InteropServices;

internal unsafe partial class Module7
{
	internal static int GetNextLine(_iobuf* TextFile, char* Line, int IgnoreComments)
	{
		int result = 1;
		while (true)
		{
			if (fgetws(Line, 250, TextFile) == null)
			{
				result = -1;
				break;
			}
			if (IgnoreComments == 0 || IsCommentLine(Line) == 0)
				break;
		}
		return result;
	}

	internal static int IsCommentLine(char* line)
	{
		while (*line == ' ' || *line == '\t')
			line++;
		return *line == ';' ? 1 : 0;
	}

	internal static char* fgetws(char* buffer, int count, _iobuf* file)
	{
		System.IO.TextReader reader = (System.IO.TextReader)GCHandle.FromIntPtr(file->Reader).Target;
		int n = 0, c = 0;
		while (n < count - 1 && c != '\n' && (c = reader.Read()) != -1)
			buffer[n++] = (char)c;
		buffer[n] = '\0';
		return n == 0 ? null : buffer;
	}
}
