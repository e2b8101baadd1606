/*
 * Immutable record of an external target URI, its relationship type string and its id. The
 * constructor stores the values as given, without checks, so nulls pass through to the getters.
 */
using System;

namespace RENVATRA.IO.Packaging.OpenXml
{
	public class ExternalRelationship
	{
		private string _id;
		private string _relationshipType;
		private Uri _uri;

		public ExternalRelationship(Uri externalUri, string relationshipType, string id)
		{
			_uri = externalUri;
			_relationshipType = relationshipType;
			_id = id;
		}

		public string Id
		{
			get { return _id; }
		}

		public string RelationshipType
		{
			get { return _relationshipType; }
		}

		public Uri Uri
		{
			get { return _uri; }
		}
	}
}
