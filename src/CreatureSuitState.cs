/*
 * Builds a suit's per-part integer values from a JSON object, reading the Body, Hands, Legs and
 * Head entries under its "parts" object.
 */
using System.Collections.Generic;
using Boomlagoon.JSON;
using UnityEngine;

public class CreatureSuitState {
  public CreatureSuitName suitName;
  public Dictionary<CreatureSuitPartName, int> parts;
  public CreatureSuitState(CreatureSuitName suitName, JSONObject suitObj) {
    this.suitName = suitName;
    // Only these four parts get entries, so looking up any other part name throws
    // KeyNotFoundException.
    parts = new Dictionary<CreatureSuitPartName, int>();
    parts[CreatureSuitPartName.Body] = suitObj.GetObject("parts").GetInt("Body");
    parts[CreatureSuitPartName.Hands] = suitObj.GetObject("parts").GetInt("Hands");
    parts[CreatureSuitPartName.Legs] = suitObj.GetObject("parts").GetInt("Legs");
    parts[CreatureSuitPartName.Head] = suitObj.GetObject("parts").GetInt("Head");
  }
}
