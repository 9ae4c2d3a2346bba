/*
 * Downloads or receives CSV text, splits it into a grid of cells and turns each titled column into
 * a BelneTec.CsvColumn, caching each parsed source in Loaded. DataFromUrl checks the cache,
 * fetches the text and passes it to DataFromText, which fixes the separator, builds the grid and
 * fills Current.Columns through OutputGrid. Current is shared by every step, so an overlapping
 * call would overwrite it.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;

using UnityEngine;
using UnityEngine.Networking;


// Helper functions for CSV handling

public class CSVReader : MonoBehaviour
{
  [Serializable]
	public class Downloaded
	{
		public string Url { get; protected set; } = "";
		public List<BelneTec.CsvColumn> Columns = new List<BelneTec.CsvColumn>();

		public Downloaded() {}
		
		public Downloaded(string url)
		{
			Url = url;
		}
	}
	
	public string AbscissaHeader = "";
	/// <summary>
	/// Index into Current.Columns, not into grid columns, because untitled grid columns are
	/// skipped.
	/// </summary>
	public int xColumn { get; protected set; } = -1;	// column index to be used as abscissa, -1 means not found
	public int RowStep = 1;
	private readonly List<Downloaded> Loaded = new List<Downloaded>();
	
	public Downloaded Current = new Downloaded();

	
	/// <summary>
	/// As a side effect, sets Current to the cached entry or to null, so callers must reassign
	/// Current on a miss.
	/// </summary>
	bool AlreadyDownloaded(string url)
	{
		Current = Loaded.Find(x => x.Url == url);
		return Current != null;
	}
	
	public IEnumerator DataFromUrl(string url)
	{
		if (AlreadyDownloaded(url))
		{
			yield break;
		}
		
		Current = new Downloaded(url);
		UnityWebRequest www;
		try
		{
			var uri = new Uri(url);
			www = UnityWebRequest.Get(uri);
		}
		catch
		{
			www = UnityWebRequest.Get(url);
		}

		yield return www.SendWebRequest();
		if (www.result == UnityWebRequest.Result.ConnectionError || www.result == UnityWebRequest.Result.DataProcessingError || www.result == UnityWebRequest.Result.ProtocolError)
		{
			if (url.Length > 0)
			{
				Debug.Log(url + ": " + www.error);
				#pragma warning disable CS0618 // Type or member is obsolete
				Engine.Message(url + ": " + www.error);
				#pragma warning restore CS0618 // Type or member is obsolete
			}
			yield break;
		}
		DataFromText(www.downloadHandler.text); 
    }
    
    void DataFromText(string text)
	{
		if (Current.Url.Length == 0)
		{
			// With no URL, the text itself serves as the cache key.
			if (AlreadyDownloaded(text))
			{
				return;
			}
			Current = new Downloaded(text);
		}

		// replace semicolon by comma when semicolon is the separator
		var searchIndex2 = text.IndexOf(';');  // semicolon
		var searchIndex1 = text.IndexOf(',');	// comma
		// Semicolons become commas when there is no comma or a semicolon comes first: "a;b,c" has
		// ';' at 1 and ',' at 3, so it becomes "a,b,c". With no semicolon the index is -1 and
		// Replace changes nothing.
		if (searchIndex1 < 0 || searchIndex2 < searchIndex1)
		{
			text = text.Replace(';', ',');
		}
				
		var grid = SplitCsvGrid(text);
		xColumn = -1;
		OutputGrid(grid);
		// A source with no matching abscissa column is not cached, so the next request downloads
		// and parses it again.
		if (xColumn < 0)
		{
			return;
		}
		foreach (var column in Current.Columns)
		{
        	column.Remove(Current.Columns[xColumn].nullValues);
        }
		Loaded.Add(Current);
	}

	void OutputGrid(string[,] grid)
	{
		Current.Columns = new List<BelneTec.CsvColumn>();
		// GetUpperBound(0) equals width because the grid has one spare column, so x covers every
		// real column.
		for (var x = 0; x < grid.GetUpperBound(0); x++)    // x == column
		{

			var title = grid[x, 0];
			if (string.IsNullOrEmpty(title))
			{
				continue;
			}
			// The first titled column becomes the abscissa when none was named; matching ignores
			// case, and a later duplicate title overrides an earlier one.
			if (AbscissaHeader == "")
			{
				AbscissaHeader = title;
			}
			if (title.ToLower() == AbscissaHeader.ToLower())
			{
				xColumn = Current.Columns.Count;
			}

			var csvColumn = new BelneTec.CsvColumn(title);
			var lastNotNullRow = 0;
			for (var y = 1; y < grid.GetUpperBound(1); y += RowStep)
			{
				if (grid[x, y] == null)
				{
					continue;
				}
				csvColumn.Add(grid[x, y]);
				lastNotNullRow = y;
			}
			// Adds the last non-null row if stepping skipped it: with RowStep 3 and data in rows 1
			// to 8, rows 1, 4 and 7 are taken, then row 8.
			for (var y = grid.GetUpperBound(1) - 1; y > 0; y--)
			{
				if (grid[x, y] == null)
				{
					continue;
				}
				if (y <= lastNotNullRow)
				{
					break;
				}
				csvColumn.Add(grid[x, y]);
				break;
			}

			Current.Columns.Add(csvColumn);
		}
	}



    string[,] SplitCsvGrid(string csvText)
    {
        string[] lines = csvText.Split("\n"[0]);

        // finds the max width of row
        int width = 0;
        for (int i = 0; i < lines.Length; i++)
        {
            string[] row = SplitCsvLine(lines[i]);
            width = Mathf.Max(width, row.Length);
        }
        string[,] outputGrid = new string[width + 1, lines.Length + 1];

        for (int y = 0; y < lines.Length; y++)
        {
            string[] row = SplitCsvLine(lines[y]);
            // A short row's missing cells (an empty last value, "2024,41," or "2024,41") read as empty; a blank
            // line stays without cells.
            for (int x = 0; x < (row.Length > 0 ? width : 0); x++)
            {
                outputGrid[x, y] = x < row.Length ? row[x] : "";

                // replace "" with " in the output
                outputGrid[x, y] = outputGrid[x, y].Replace("\"\"", "\"");
            }
        }     

        return outputGrid;
    }

    string[] SplitCsvLine(string line)
    {
        // ExplicitCapture makes the named group x number 1, so each value is the field without its
        // enclosing quotes; the empty lookahead branch yields an empty value for ",,", and CR or
        // LF never enters a value.
        return (from Match m in Regex.Matches(line,
        @"(((?<x>(?=[,\r\n]+))|""(?<x>([^""]|"""")+)""|(?<x>[^,\r\n]+)),?)",
        RegexOptions.ExplicitCapture)
                select m.Groups[1].Value).ToArray();
    }
}
