/*
 * Keeps FMOD channels under unique string names for lookup and drops stopped ones when Clean runs;
 * AddChannel, NameIsFree and GetChannel all go through FindChannel, which gives -1 for a missing
 * name.
 */
using System;
using System.Collections.Generic;
using FMOD;

namespace GameFramework.Sound
{
  class ChannelList
  {
    List<ChannelRec> channels = new List<ChannelRec>();

    /// <summary>
    /// Searches the channels collection for the specified channel by name. 
    /// </summary>
    private int FindChannel(string name)
    {
      foreach (ChannelRec rec in channels)
        if (rec.name == name)
        {
          return channels.IndexOf(rec);
        }
      return -1;
    }

    /// <summary>
    /// Removes all non playing channels
    /// </summary>
    public void Clean()
    {
      // Loops over a copy because removing from the list being enumerated would make the foreach
      // throw.
      List<ChannelRec> channelsCopy = new List<ChannelRec>(this.channels);
      foreach (ChannelRec rec in channelsCopy)
      {
        bool playing = false;
        rec.channel.isPlaying(ref playing);
        if (playing == false)
        {
          channels.Remove(rec);
        }
      }
    }

    /// <summary>
    /// Adds a channel to the collection.
    /// </summary>
    public void AddChannel(FMOD.Channel channel, string name)
    {
      // A name already in use is ignored silently, so the first channel added under that name
      // stays.
      if (NameIsFree(name))
      {
        ChannelRec rec = new ChannelRec();
        rec.channel = channel;
        rec.name = name;
        channels.Add(rec);
      }
    }

    public bool NameIsFree(string name)
    {
      if (FindChannel(name) < 0)
      {
        return true;
      }
      return false;
    }

    public FMOD.Channel GetChannel(string name)
    {
      int index = FindChannel(name);
      if (index >= 0)
      {
        return channels[index].channel;
      }
      // Callers get null when no channel has this name.
      return null;
    }
  }
}
