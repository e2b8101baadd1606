using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace RENVATRA.Xml
{
	/// <summary>
	/// Builds a tree of tags from appended tags and text and writes it out as balanced markup.
	/// A closing tag closes any tags still open inside it; a closing tag that matches no open
	/// tag is dropped and reported through CloseUnopenTag. Tags still open at EndWrite are
	/// closed there.
	/// </summary>
	public class XmlWriter : IXmlWriter
	{
		protected Stack<XmlTag> openTagStack = new Stack<XmlTag>();
		private XmlTagCollection rootTags = new XmlTagCollection();
		private bool failed;

		/// <summary>
		/// Raised when a tag closes with no content; a handler can have it removed.
		/// </summary>
		public event EventHandler<CloseEmptyTagEventArgs> CloseEmptyTag;

		/// <summary>
		/// Raised for a closing tag whose tag is not open; the closing tag is dropped.
		/// </summary>
		public event EventHandler<CloseUnopenTagEventArgs> CloseUnopenTag;

		public bool IsEmpty { get { return rootTags.Count == 0; } }

		public ReadOnlyCollection<XmlTag> OpenTagStack
		{
			get { return new ReadOnlyCollection<XmlTag>(openTagStack.Reverse().ToList()); }
		}

		/// <summary>
		/// The collection that receives the next tag or text: the children of the innermost
		/// open tag, or the top level.
		/// </summary>
		protected XmlTagCollection OpenTagCollection
		{
			get { return openTagStack.Count == 0 ? rootTags : openTagStack.Peek().Children; }
		}

		public virtual void BeginWrite()
		{
			rootTags = new XmlTagCollection();
			openTagStack.Clear();
			failed = false;
		}

		public virtual string EndWrite()
		{
			string result = rootTags.ToStringHierarchical();
			BeginWrite();
			return result;
		}

		public bool AppendText(string text)
		{
			if (failed)
				return false;
			if (!OnAppendText(text))
			{
				failed = true;
				return false;
			}
			return true;
		}

		public TranslateTagAction AppendTag(XmlTag tag)
		{
			if (failed)
				return TranslateTagAction.Fail;
			TranslateTagAction action = OnAppendTag(tag);
			if (action == TranslateTagAction.Fail)
				failed = true;
			return action;
		}

		public bool IsTagOpen(string name)
		{
			foreach (XmlTag tag in openTagStack)
				if (tag.Name.Equals(name))
					return true;
			return false;
		}

		/// <summary>
		/// True when the tag is open and none of the boundary tags is open inside it.
		/// </summary>
		public bool IsTagOpenInside(string name, string[] boundaryNames)
		{
			foreach (XmlTag tag in openTagStack) // innermost first
			{
				if (tag.Name.Equals(name))
					return true;
				if (Array.IndexOf(boundaryNames, tag.Name) >= 0)
					return false;
			}
			return false;
		}

		protected virtual bool OnAppendText(string text)
		{
			if (string.IsNullOrEmpty(text))
				return true;
			OpenTagCollection.Add(new XmlTag(text, TagGate.Text));
			return true;
		}

		protected virtual TranslateTagAction OnAppendTag(XmlTag tag)
		{
			switch (tag.Gate)
			{
				case TagGate.Text:
					return OnAppendText(tag.Name) ? TranslateTagAction.Continue : TranslateTagAction.Fail;

				case TagGate.Open:
					OpenTagCollection.Add(tag);
					openTagStack.Push(tag);
					return TranslateTagAction.Continue;

				case TagGate.Close:
					if (!IsTagOpen(tag.Name))
					{
						if (CloseUnopenTag != null)
							CloseUnopenTag(this, new CloseUnopenTagEventArgs(tag));
						return TranslateTagAction.Continue;
					}
					XmlTag openTag;
					do
					{
						openTag = openTagStack.Pop();
						CloseTag(openTag);
					} while (!openTag.Name.Equals(tag.Name));
					return TranslateTagAction.Continue;

				default:
					OpenTagCollection.Add(tag);
					return TranslateTagAction.Continue;
			}
		}

		// Called once the tag is off the stack, so OpenTagCollection is its parent's list.
		private void CloseTag(XmlTag openTag)
		{
			if (openTag.Children.Count > 0 || CloseEmptyTag == null)
				return;
			CloseEmptyTagEventArgs e = new CloseEmptyTagEventArgs(openTag);
			CloseEmptyTag(this, e);
			if (e.RemoveEmptyTag)
			{
				XmlTagCollection family = OpenTagCollection;
				int index = family.LastIndexOf(openTag);
				if (index >= 0)
					family.RemoveAt(index);
			}
		}
	}
}
