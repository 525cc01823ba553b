/*
 * Error codes and file identifiers for run history; values are explicit, with Begin entries at 1
 * and 4 heading the local database and network groups.
 */
namespace RunHistory
{
	public enum ErrorCode {
		None=0,
		BeginLocalDatabaseErrors=1,
		FailedToSaveRun=2,
        FailedToWriteToDatabase = 3,
        BeginNetworkErrors=4,
		FailedToUploadRun=5,
		FailedToDownloadData=6,
		FailedToUploadData=7,
	}

	public enum ErrorFile {
		None=0,
		RunHistoryManager=1,
		RunHistoryMigrationHelper=2,
		Database=3,
		MainDb=4,
		DataDb=5,
		DbStatusDbEntry=6,
		GlobalDbEntry=7,
		UserDbEntry=8,
		MigrationRunListDbEntry=9,
		RunMinDbEntry=10,
		RunFullDbEntry=11,
	}
}
