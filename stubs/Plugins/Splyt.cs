// Stand-in for the Splyt analytics SDK: transactions are kept in memory (Instrumentation.transactions) and each call logs a line.
using System.Collections.Generic;
using UnityEngine;

namespace Splyt
{
	public class Transaction
	{
		public readonly string category;
		public readonly string transactionId;
		public readonly Dictionary<string, object> properties = new Dictionary<string, object>();
		public bool begun;
		public bool ended;

		public Transaction(string _category, string _transactionId)
		{
			category = _category;
			transactionId = _transactionId;
		}

		public Transaction setProperty(string _key, object _value)
		{
			properties[_key] = _value;
			Debug.Log("[Splyt] " + this + " " + _key + " = " + (_value ?? "null"));
			return this;
		}

		public void begin()
		{
			begun = true;
			Debug.Log("[Splyt] begin " + this);
		}

		public void end()
		{
			ended = true;
			Debug.Log("[Splyt] end " + this);
		}

		public override string ToString()
		{
			return category + "#" + transactionId;
		}
	}

	public static class Instrumentation
	{
		public static List<Splyt.Transaction> transactions = new List<Splyt.Transaction>();

		public static Splyt.Transaction Transaction(string _category, string _transactionId)
		{
			Splyt.Transaction transaction = new Splyt.Transaction(_category, _transactionId);
			transactions.Add(transaction);
			Debug.Log("[Splyt] new transaction " + transaction);
			return transaction;
		}
	}
}
