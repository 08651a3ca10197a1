/*
 * Holds an island's name and its upgrade level for each zone type.
 */
using System.Collections.Generic;
using Boomlagoon.JSON;
using UnityEngine;

public class IslandState {
  public IslandName name;
  public Dictionary<ZoneType, int> upgradeLevels;

  public IslandState() {
  }
}
