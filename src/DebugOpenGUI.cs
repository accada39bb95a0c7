/*
 * Defines two plain serializable data holders: display settings (visibility flags, line limit,
 * spacing, font size, repeat cutoff) and a log entry with its text, Unity LogType and stack trace.
 */
using System;
using UnityEngine;

[Serializable]
public class LoggerSettings {
  public bool StartHidden = false;
  public bool AllowReopen = true;
  public int MaxLinesVisible = 20;
  public float LabelSpacing = 4.0f;
  public int FontSize = 18;
  public int RepeatedMessageCutOff = 5;
}

[Serializable]
public class LogStorage {
  public string VisibleString;
  public LogType StringType;
  public string StackTrace;

  public LogStorage(string InVisibleString, LogType InStringType, string InStackTrace) {
    VisibleString = InVisibleString;
    StringType = InStringType;
    StackTrace = InStackTrace;
  }
}
