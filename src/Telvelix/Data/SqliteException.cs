/*
 * Exception type that only passes its message on to Exception.
 */
using System;
using UnityEngine;

namespace Telvelix.Data
{
    public class SqliteException : Exception
    {
        public SqliteException(string message) : base(message) { }
    }
}
