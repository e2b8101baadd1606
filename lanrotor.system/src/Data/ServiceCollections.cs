using System;

namespace LANROTOR.Data
{
	/// <summary>
	/// A collection of ServiceCollection objects. A ServiceCollection is a Module,
	/// which means that it has a database file associated with it.
	/// </summary>
	public sealed class ServiceCollections : ModuleCollection<ServiceCollection>
	{
		#region Public
		/// <summary>
		/// Creates a new <see cref="ServiceCollection" />, adds it to <b>this</b>
		/// <see cref="ServiceCollections" />, creates its database, and returns it.
		/// </summary>
		/// <param name="name">The name of the <see cref="ServiceCollection" />.</param>
		/// <param name="id">The <see cref="Guid" /> to associate with the database name of the module.</param>
		/// <returns>Returns the newly created <see cref="ServiceCollection" />.</returns>
		public override ServiceCollection New(string name, Guid id)
		{
			// Same sequence as creating a hymnal. The database name is derived from the id, and
			// the module is added last, so a CreateModule failure leaves this collection
			// unchanged.
			string databaseName = Globals.GetDatabaseName("servicecollection", id);
			string newUsername = Globals.Preferences.UserName;

			ServiceCollection serviceCollection = new ServiceCollection(databaseName, newUsername, id, ModuleOpenMode.Editor);
			CreateModule(serviceCollection);
			serviceCollection.Name = name;
			Add(serviceCollection);
			return serviceCollection;
		}
		#endregion
	}
}
