/*
 * Data holders for translation files. TranslationFile maps each key to its list of operands.
 * HashTranslationFile reduces each key to the set of its parameter operand texts, or to the
 * NotTranslated marker alone. HashTranslationFile equality uses the file name only, so set
 * operations over these files pair them by name and ignore their contents.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NorveVia.Platform.Localization.Core.Model;
using Nemerle;
using Nemerle.Core;

namespace NorveVia.Platform.Localization.Build.CommonStructs
{
  public static class TranslationConstants
  {
    public static string NotTranslated = "NOT TRANSLATED";
  }
  /// <summary>
  /// Stores the dictionary reference it is given, so later changes to that dictionary show through
  /// KeyValueCollection.
  /// </summary>
  public class TranslationFile
  {
    public string FileName { get; private set;}
    public Dictionary<string, list<Operand>> KeyValueCollection { get; private set; }
    public TranslationFile(string fileName, Dictionary<string, list<Operand>> keyValueCollection)
    {
      FileName = fileName;
      KeyValueCollection = keyValueCollection;
    }
  }

  public class HashTranslationFile 
  {
    public string FileName { get; private set;}
    /// <summary>
    /// Each key maps to the texts of its parameter operands, or to a set holding only the
    /// NotTranslated marker.
    /// </summary>
    public Dictionary<string, HashSet<string>> ParameterHashesDictionary { get; private set; }

    public HashTranslationFile(string fileName, Dictionary<string, HashSet<string>> parameterHashesDictionary)
    {
      FileName = fileName;
      ParameterHashesDictionary = parameterHashesDictionary;
    }
    
    /// <summary>
    /// Files are equal when their names are, so Except and Intersect match files by name.
    /// </summary>
    public override bool Equals(object obj)
    {
      return obj is HashTranslationFile other && other.FileName == FileName;
    }

    public override int GetHashCode()
    {
      return FileName.GetHashCode();
    }

    /// <summary>
    /// Private so that only FromTranslationFile builds instances this way; the object initializer
    /// there can still set the private setters.
    /// </summary>
    HashTranslationFile()
    {
      FileName = "";
      ParameterHashesDictionary = new Dictionary<string, HashSet<string>>();
    }

    public static HashTranslationFile FromTranslationFile(TranslationFile translationFile)
    {
      var result = new HashTranslationFile { FileName = translationFile.FileName };
      foreach (var keyValuePair in translationFile.KeyValueCollection)
      {
        result.ParameterHashesDictionary[keyValuePair.Key] = new HashSet<string>();
        // Takes this path only when the key has exactly one operand whose text contains "NOT
        // TRANSLATED". Such a key gets {"NOT TRANSLATED"} and no parameter entries.
        if (keyValuePair.Value.Count() == 1 &&
            keyValuePair.Value.First().ToString().Contains(TranslationConstants.NotTranslated))
        {
          result.ParameterHashesDictionary[keyValuePair.Key].Add(TranslationConstants.NotTranslated);
          continue;
        }
        foreach (var val in keyValuePair.Value)
        {
          // Other operand kinds are skipped. Equal parameter texts collapse into one set entry.
          if (val is Operand.Param)
          {
            result.ParameterHashesDictionary[keyValuePair.Key].Add($"{val}");
          }
        }
      }
      return result;
    }
  }
}
