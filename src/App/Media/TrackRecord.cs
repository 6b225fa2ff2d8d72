/*
 * Plain data holder with public fields and no logic, whose values stay at their defaults until
 * assigned.
 */
using System;

namespace App.Media
{
     internal class TrackRecord
     {
          public EntryKind Owner;
          public long Size;
          public string Location;
          public string Name;
          public string Comment;
          public DateTime DateAdded;
          public DateTime DateModified;
     }
}
