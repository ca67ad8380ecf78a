/*
 * Holds currency records parsed once, during construction, from a currencyInfo.js file in the app
 * data directory. It answers lookups by id or by name and returns a list sorted by name. The
 * default currency is stored only as an id in the price guide preferences and is resolved through
 * the id lookup on every read. If the file is absent, all three collections stay null, so every
 * lookup and the list return null. The constructor publishes the instance to
 * ICurrencyInfoService.Instance only after loading finishes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;
using Studio.Application.Configuration.Path;
using Studio.Application.Preferences;
using Studio.DataModel.Info;

namespace Studio.Application.Services.Backend
{
	public class CurrencyInfoService : ICurrencyInfoService
	{
		public CurrencyInfo DefaultCurrency
		{
			get => GetCurrencyInfoById(_priceGuidePreferences.DefaultCurrency.Value);
			// Assigning null stores id 0, and reading then returns whatever the id lookup holds
			// for 0, or null.
			set => _priceGuidePreferences.DefaultCurrency.Value = value?.Id ?? 0;
		}

		private readonly IFileSystemService _fileSystemService;
		private readonly StudioPath.AppDataDirectory _appDataDirectory;
		private readonly IPriceGuidePreferences _priceGuidePreferences;

		private Dictionary<int, CurrencyInfo> _currencyInfoDic;
		private Dictionary<string, CurrencyInfo> _currencyInfoDicByName;
		private List<CurrencyInfo> _sortedCurrencyList;

		public CurrencyInfoService(IFileSystemService fileSystemService, IPriceGuidePreferences priceGuidePreferences, StudioPath.AppDataDirectory appDataDirectory)
		{
			_fileSystemService = fileSystemService;
			_priceGuidePreferences = priceGuidePreferences;
			_appDataDirectory = appDataDirectory;
			LoadData();
			
			ICurrencyInfoService.Instance = this;  // Initialization order dilemma, So assign a value here instead
		}

		public CurrencyInfo GetCurrencyInfoById(int id)
		{
			return _currencyInfoDic?.GetValueOrDefault(id);
		}

		public CurrencyInfo GetCurrencyInfoByName(string name)
		{
			return _currencyInfoDicByName?.GetValueOrDefault(name);
		}

		/// <summary>
		/// Returns the internal list itself, already sorted by name, or null when no file was
		/// loaded.
		/// </summary>
		public ICollection<CurrencyInfo> GetCurrencyInfos()
		{
			return _sortedCurrencyList;
		}

		private void LoadData()
		{
			var filePath = Path.Combine(_appDataDirectory.Path, "currencyInfo.js");
			if (!_fileSystemService.FileExists(filePath))
			{
				Debug.Log("No Currency Info File Exist");
				return;
			}

			_currencyInfoDic = new Dictionary<int, CurrencyInfo>();
			_currencyInfoDicByName = new Dictionary<string, CurrencyInfo>();
			_sortedCurrencyList = new List<CurrencyInfo>();

			var lines = _fileSystemService.ReadAllText(filePath).Replace("\r", "").Split('\n', StringSplitOptions.None);

			// The first and last lines are skipped, so each line between them must hold one record
			// with id, code, name and exRate in that order. For a line starting
			// "12":{code:"USD",name:, the colon is at 4, idStr "12" loses its outer characters to
			// give 12, and the code starts at 4+2+5=11. Each field drops the one character before
			// the next marker, such as the comma before name.
			for (var index = 1; index < lines.Length - 1; ++index)
			{
				var line = lines[index];
				var startIndex = 0;
				var endIndex = line.IndexOf(':');
				// id
				var idStr = line.Substring(startIndex, endIndex - startIndex);
				idStr = idStr.Substring(1, idStr.Length - 2).Replace("\"","");
				var idInt = int.Parse(idStr);

				startIndex = endIndex + 2 + "code:".Length;
				endIndex = line.IndexOf("name", StringComparison.Ordinal);
				// code
				var code = line.Substring(startIndex, endIndex - startIndex - 1).Replace("\"","");

				startIndex = endIndex + "name:".Length;
				endIndex = line.IndexOf("exRate", StringComparison.Ordinal);
				// name
				var name = line.Substring(startIndex, endIndex - startIndex - 1).Replace("\"","");

				startIndex = endIndex + "exRate:".Length;
				endIndex = line.IndexOf("}", StringComparison.Ordinal);
				// exRate
				var exRateStr = line.Substring(startIndex, endIndex - startIndex - 1).Replace("\"","");
				// Parsed with the invariant culture, so the decimal separator is always a dot.
				var exRate = float.Parse(exRateStr, CultureInfo.InvariantCulture);

				var currencyInfo = new CurrencyInfo
				{
					Id = idInt,
					Code = code,
					Name = name,
					ExRate = exRate
				};

				// Dictionary.Add throws on a repeated id or name, and the exception escapes the
				// constructor, as do parse errors and lines without the expected markers.
				_currencyInfoDic.Add(idInt, currencyInfo);
				_currencyInfoDicByName.Add(name, currencyInfo);
				_sortedCurrencyList.Add(currencyInfo);
			}
			
			// Ordinal comparison orders names by character code, so uppercase initials sort before
			// lowercase ones whatever the culture.
			_sortedCurrencyList.Sort((x, y) => string.Compare(x.Name, y.Name, StringComparison.Ordinal));
		}
	}
}
