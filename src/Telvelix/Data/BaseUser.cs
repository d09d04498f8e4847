/*
 * Holds a player's profile and a process-wide current user that is created on demand and saved to
 * TelvelixPrefs as compact JSON under a single key. Only Id, Name and Token go into that JSON;
 * Gold, Gem, Win, Lose, Draw and Level stay in memory only.
 */
using System;

namespace Telvelix.Data
{
    public class BaseUser : TelvelixObject
    {
        private static readonly string KEY_USER = "user";
        public int Gold
        {
            get;
            set;
        }
        public int Gem {
            get;
            set;
        }
        public int Win {
            get;
            set;
        }
        public int Lose {
            get;
            set;
        }
        public int Draw {
            get;
            set;
        }

        public long Id;
        public string Name = string.Empty;
        public int Level;
        public string Token = string.Empty;

        public static BaseUser m_CurrentUser;
        /// <summary>
        /// The getter never returns null: when nothing has been set it creates an empty user whose
        /// Id is 0 and whose Token is empty.
        /// </summary>
        public static BaseUser CurrentUser
        {
            get
            {
                if (m_CurrentUser == null)
                {
                    m_CurrentUser = new BaseUser();
                }
                return m_CurrentUser;
            }
            set
            {
                // A non-null user is stored and saved only if it has a positive Id and a non-empty
                // Token; any other non-null user is ignored. Null removes the saved entry from the
                // prefs.
                if (value != null)
                {
                    if (value.Id > 0 && !string.IsNullOrEmpty(value.Token))
                    {
                        m_CurrentUser = value;
                        TelvelixPrefs.Default.SetString(KEY_USER, m_CurrentUser.ToString());
                        TelvelixPrefs.Default.Save();
                    }
                    else
                    {
                    }
                }
                else
                {
                    TelvelixPrefs.Default.Remove(KEY_USER);
                    TelvelixPrefs.Default.Save();
                }
            }
        }
        public static bool isLogin()
        {
            return false;
        }

        public override String ToString()
        {
            JSONObject jo = new JSONObject();
            jo.Put("id", this.Id);
            jo.Put("name", this.Name);
            jo.Put("token", this.Token);
            return jo.ToString();
        }
    }
}
