/*
 * Builds a buff's title and description from localized strings keyed by the buff type's name.
 */
using UnityEngine;
using System;

static class BuffTypeMethods {

    public static string GetDescription(this BuffType buffType, int durationHours, int usesLeft, float percent, float value) {

        // The key is "BuffDescription" plus the enum name, with {uses}, {hours}, {percent} and
        // {value} filled in.
        return GameConfig.Instance.strings["BuffDescription" + buffType.ToString()]
                                .Replace("{uses}", usesLeft.ToString())
                                .Replace("{hours}", durationHours.ToString())
                                .Replace("{percent}", percent.ToString())
                                .Replace("{value}", value.ToString());
    }

    public static string GetTitle(this BuffType buffType) {
        return GameConfig.Instance.strings["BuffTitle" + buffType.ToString()];
    }
}
