/*
 * Subclasses the ZalnotorData80 factory so that each read of UserDatabases builds a new
 * ZalnotorData811 reader on the factory's db.
 */
using ForeignMigratorCore.ZalnotorData;
using psaobsolete;

namespace ZalnotorData811
{
	public class ZalnotorObjectFactory : ZalnotorData80.ZalnotorObjectFactory, IZalnotorObjectFactory
	{
		public ZalnotorObjectFactory() { }

		public ZalnotorObjectFactory(PSAMySQLDatabase db)
			: base(db)
		{}

		public override IUserDatabases UserDatabases
		{
			get { return new UserDatabases(db, this); }
		}
	}
}
