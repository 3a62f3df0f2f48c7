// Stand-in of the Revit API (RevitAPI.dll): transactions with real roll-back, and the exceptions.
using System;

namespace Autodesk.Revit.DB
{
	public enum TransactionStatus { Uninitialized = 0, Started = 1, RolledBack = 2, Committed = 3, Pending = 4, Error = 5 }

	public class Transaction : IDisposable
	{
		private readonly Document doc;
		private int mark;

		public Transaction(Document document, string name) { doc = document; Name = name; }
		public Transaction(Document document) : this(document, "") { }

		public string Name { get; }
		internal TransactionStatus Status { get; private set; } = TransactionStatus.Uninitialized;
		public TransactionStatus GetStatus() => Status;
		public bool HasStarted() => Status == TransactionStatus.Started;
		public bool HasEnded() => Status == TransactionStatus.Committed || Status == TransactionStatus.RolledBack;

		public TransactionStatus Start()
		{
			// Only this transaction's own state is checked, so a second Transaction can start
			// while another is open in the document, which Revit refuses with an exception.
			if (Status == TransactionStatus.Started) throw new Exceptions.InvalidOperationException("The transaction has already been started.");
			mark = doc.UndoLog.Count;
			doc.OpenTransactions++;
			return Status = TransactionStatus.Started;
		}

		/// <summary>
		/// The name is ignored, unlike Revit, which uses it as the transaction's name.
		/// </summary>
		public TransactionStatus Start(string name) => Start();

		public TransactionStatus Commit()
		{
			if (Status != TransactionStatus.Started) throw new Exceptions.InvalidOperationException("The transaction has not been started.");
			doc.OpenTransactions--;
			return Status = TransactionStatus.Committed;
		}

		public TransactionStatus RollBack()
		{
			if (Status != TransactionStatus.Started) throw new Exceptions.InvalidOperationException("The transaction has not been started.");
			doc.UndoTo(mark);
			doc.OpenTransactions--;
			return Status = TransactionStatus.RolledBack;
		}

		public void Dispose()
		{
			if (Status == TransactionStatus.Started) RollBack();
		}
	}

	public class SubTransaction : IDisposable
	{
		private readonly Document doc;
		private int mark;
		private bool started;

		public SubTransaction(Document document) { doc = document; }

		public TransactionStatus Start()
		{
			if (!doc.IsModifiable) throw new Exceptions.InvalidOperationException("A sub-transaction needs an open transaction.");
			mark = doc.UndoLog.Count;
			started = true;
			return TransactionStatus.Started;
		}

		public TransactionStatus Commit() { started = false; return TransactionStatus.Committed; }

		public TransactionStatus RollBack() { doc.UndoTo(mark); started = false; return TransactionStatus.RolledBack; }

		public void Dispose() { if (started) RollBack(); }
	}

	public class TransactionGroup : IDisposable
	{
		private readonly Document doc;
		private int mark;
		private bool started;

		public TransactionGroup(Document document, string name) { doc = document; }
		public TransactionGroup(Document document) : this(document, "") { }

		public TransactionStatus Start() { mark = doc.UndoLog.Count; started = true; return TransactionStatus.Started; }
		public TransactionStatus Commit() { started = false; return TransactionStatus.Committed; }
		public TransactionStatus Assimilate() { started = false; return TransactionStatus.Committed; }
		public TransactionStatus RollBack()
		{
			doc.OpenTransactions++;
			doc.UndoTo(mark);
			doc.OpenTransactions--;
			started = false;
			return TransactionStatus.RolledBack;
		}
		public bool HasStarted() => started;
		public void Dispose() { if (started) RollBack(); }
	}
}

namespace Autodesk.Revit.Exceptions
{
	public class ApplicationException : System.Exception
	{
		public ApplicationException(string message) : base(message) { }
	}

	public class InvalidOperationException : ApplicationException
	{
		public InvalidOperationException(string message) : base(message) { }
	}

	public class ModificationOutsideTransactionException : InvalidOperationException
	{
		public ModificationOutsideTransactionException(string message) : base(message) { }
	}

	public class ArgumentException : ApplicationException
	{
		public ArgumentException(string message) : base(message) { }
	}

	public class OperationCanceledException : ApplicationException
	{
		public OperationCanceledException(string message) : base(message) { }
	}
}
