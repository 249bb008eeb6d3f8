// Stand-in for the game's online back end, a game server reached over the network: it logs a
// device in as a player, links the player to a Facebook account, keeps the stats the player posts
// and answers the best heights of the player's Facebook friends. Its data is the file
// online_players.json under Application.persistentDataPath, read and written on each call (a user
// may add players to it); the friends are asked of Facebook's Graph API (the Facebook stand-in)
// for the linked account. Every call answers at once; a call for an unknown player changes
// nothing.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using Facebook.Unity;
using UnityEngine;

namespace OnlineBackend
{
    /// <summary>
    /// One player as the server keeps it.
    /// </summary>
    public class Player
    {
        public string PlayerId { get; set; }
        public string DeviceId { get; set; }
        public string FacebookId { get; set; }
        public int BestHeight { get; set; }
        public int Population { get; set; }
    }

    public static class GameServer
    {
        const string FileName = "online_players.json";

        static readonly JsonSerializerOptions s_options = new JsonSerializerOptions
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            PropertyNameCaseInsensitive = true,
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
            WriteIndented = true
        };

        static string FilePath
        {
            get { return Path.Combine(Application.persistentDataPath, FileName); }
        }

        static List<Player> Read()
        {
            return File.Exists(FilePath) ? JsonSerializer.Deserialize<List<Player>>(File.ReadAllText(FilePath), s_options) : new List<Player>();
        }

        static void Write(List<Player> players)
        {
            File.WriteAllText(FilePath, JsonSerializer.Serialize(players, s_options));
        }

        /// <summary>
        /// Answers the device's player id; a new device gets a new player.
        /// </summary>
        public static void LoginWithDevice(string deviceId, Action<string> done)
        {
            List<Player> players = Read();
            Player player = players.Find(p => p.DeviceId == deviceId);
            if (player == null)
            {
                player = new Player { PlayerId = Guid.NewGuid().ToString("N"), DeviceId = deviceId };
                players.Add(player);
                Write(players);
            }
            done(player.PlayerId);
        }

        public static void LinkFacebook(string playerId, string facebookId)
        {
            List<Player> players = Read();
            Player player = players.Find(p => p.PlayerId == playerId);
            if (player != null)
            {
                player.FacebookId = facebookId;
                Write(players);
            }
        }

        /// <summary>
        /// Keeps the best height and the best population posted.
        /// </summary>
        public static void PostStats(string playerId, int height, int population)
        {
            List<Player> players = Read();
            Player player = players.Find(p => p.PlayerId == playerId);
            if (player != null)
            {
                player.BestHeight = Math.Max(player.BestHeight, height);
                player.Population = Math.Max(player.Population, population);
                Write(players);
            }
        }

        /// <summary>
        /// The player, then each player linked to one of the player's Facebook friends, as the
        /// Graph API lists them for the player's linked account (none without a link or an answer).
        /// </summary>
        public static void GetFriendScores(string playerId, Action<List<Player>> done)
        {
            List<Player> players = Read();
            List<Player> scores = new List<Player>();
            Player player = players.Find(p => p.PlayerId == playerId);
            if (player == null)
            {
                done(scores);
                return;
            }
            scores.Add(player);
            if (player.FacebookId == null)
            {
                done(scores);
                return;
            }
            FB.API("/" + player.FacebookId + "/friends", HttpMethod.GET, result =>
            {
                object data;
                if (string.IsNullOrEmpty(result.Error) && result.ResultDictionary.TryGetValue("data", out data))
                {
                    foreach (object friend in (List<object>)data)
                    {
                        string facebookId = (string)((IDictionary<string, object>)friend)["id"];
                        scores.AddRange(players.FindAll(p => p.FacebookId == facebookId));
                    }
                }
                done(scores);
            });
        }

        /// <summary>
        /// Answers null when the player is unknown or has no linked account.
        /// </summary>
        public static void GetFacebookId(string playerId, Action<string> done)
        {
            Player player = Read().Find(p => p.PlayerId == playerId);
            done(player == null ? null : player.FacebookId);
        }
    }
}
