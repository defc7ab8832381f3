/*
 * Unpacks a downloaded sync zip from the personal folder and loads each JSON entry into the local
 * database, one dataset per entry. ExtractDownloadedFile first reads an optional manifest entry
 * holding one Record100SyncRequest per company. It then walks every other entry and takes the
 * dataset and company code from the underscore-separated entry name. For each dataset it decides
 * whether to clear the local table by comparing the SyncHistory date with the manifest's load
 * stamp. Each entry's records sit in the shared _sync100Records field, which the Save*ToDatabase
 * wrappers pass to SaveDataToDatabase<T> for deserializing and chunked saving. After every entry
 * is handled, the manifest stamps are written back to SyncHistory, and progress and errors go to
 * the main thread through MessagingCenter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Evtetro.WMS.Native;
using XLabs;
using XLabs.Ioc;
using Evtetro.WMS.Sync.Helpers;
using Evtetro.WMS.Sync.Model;
using Newtonsoft.Json;
using System.IO.Compression;
using Xamarin.Forms;
using Evtetro.WMS.Sync.Messages;
using AliasItem = Evtetro.WMS.Desktop.DataAccess.AliasItem;
using FreezeItem = Evtetro.WMS.Desktop.DataAccess.FreezeItem;

namespace Evtetro.WMS.Sync.Services
{
	/// <summary>
	/// An instance keeps per-run state in its fields: the zip path, the manifest, the current
	/// company and the current entry's records. Overlapping calls on one instance would therefore
	/// share and overwrite these values.
	/// </summary>
	public class SyncFileExtractor: ISyncFileExtractor{

		/// <summary>
		/// Full personal-folder path of the zip, set at the start of ExtractDownloadedFile; the
		/// finished message reports the unprefixed file name instead.
		/// </summary>
		string _zipFile = string.Empty;
		/// <summary>
		/// Resolves the personal-folder path and checks, sizes and deletes the zip file.
		/// </summary>
		IFileServiceShared _fileService;
		/// <summary>
		/// Runs every SQL statement and save in this class, including the SyncHistory lookups and
		/// upserts.
		/// </summary>
		IDataAsyncService _dataService;
		ICurrentService _currentService;
		/// <summary>
		/// Records of the entry being processed. A dataset case fills it, SaveDataToDatabase reads
		/// it, and the case clears it afterwards, so it must be assigned before the save call and
		/// emptied before the next entry.
		/// </summary>
		List<Sync100Record> _sync100Records = new List<Sync100Record>();
		/// <summary>
		/// Per-company manifest read from the responserecordlist entry. Its Last*Load values decide
		/// reloads, and its Last*Load and Last*Sync values are written to SyncHistory at the end;
		/// it stays an empty list when the zip has no usable manifest.
		/// </summary>
		List<Record100SyncRequest> records;
		/// <summary>
		/// Background sync task whose Log list receives one Sync100Log for every table that
		/// SaveDataToDatabase writes.
		/// </summary>
		IBackgroundSyncTask _sync;
		/// <summary>
		/// Largest number of items handed to SaveAllItemsString in one call after the first chunk.
		/// </summary>
		const int _skipChunk = 500;
		/// <summary>
		/// One progress message object is reused for every update. Each update changes Message and
		/// queues a send on the main thread, so a subscriber sees whatever text Message holds when
		/// the queued send actually runs.
		/// </summary>
		DownloadBuildMessage _message = new DownloadBuildMessage();

		bool _reload;
		/// <summary>
		/// The two-argument overload sets this, but each dataset case resets and recomputes _reload
		/// before reading it. After a run it holds the decision made for the last processed dataset
		/// that had records.
		/// </summary>
		public bool Reload{ get{ return _reload; } set{ _reload = value; }}
		/// <summary>
		/// Company whose rows are being loaded. It starts as the current company and is replaced by
		/// the third underscore-separated part of each entry name that has one.
		/// </summary>
		string _companyCode = string.Empty;


		/// <summary>
		/// The four services come from the XLabs Resolver, so they must be registered before this
		/// class is constructed.
		/// </summary>
		public SyncFileExtractor ()
		{
			_fileService = Resolver.Resolve<IFileServiceShared> ();
			_dataService = Resolver.Resolve<IDataAsyncService> ();
			_currentService = Resolver.Resolve<ICurrentService> ();
			_sync = Resolver.Resolve<IBackgroundSyncTask> ();
			// Uses the CompanyCode of the CurrentCompany object when one is set and falls back to
			// CurrentCompanyCode otherwise.
			_companyCode = _currentService.CurrentCompany == null ? _currentService.CurrentCompanyCode : _currentService.CurrentCompany.CompanyCode;
		}

		/// <summary>
		/// Stores the reload flag and delegates to the one-argument overload. No dataset decision
		/// reads the stored value, because each case sets _reload to false and recomputes it first.
		/// </summary>
		public async Task<bool> ExtractDownloadedFile(string filename, bool reload){
			Reload = reload;
			return await ExtractDownloadedFile (filename);
		}

		/// <summary>
		/// Returns false when the zip is missing, is empty (it is deleted first), or when an
		/// exception reaches the outer catch. A failure inside one entry or one dataset is reported
		/// and skipped, and the method still returns true.
		/// </summary>
		public async Task<bool> ExtractDownloadedFile(string filename){
			// The argument is resolved against the personal folder, so callers pass a file name
			// rather than a full path.
			_zipFile = _fileService.PrependPersonalFolder (filename);
			if (!_fileService.FileExists (_zipFile)) {
				return false;
			}
			// A zero-size zip is deleted before returning false, so a later call with the same
			// name finds no file at all.
			if (!_fileService.FileHasSize (_zipFile)) {
				_fileService.FileDelete (_zipFile);
				return false;
			}

			// This first progress text goes out before the zip is opened.
			_message.Message = "extracting zip file...";
			// Every send here is queued with BeginInvokeOnMainThread, so subscribers run on the
			// main thread after this method has already moved on.
			Device.BeginInvokeOnMainThread (() => {
				MessagingCenter.Send(_message, "DownloadBuildMessage");
			});

			try {
				// Reset on every call so that a manifest from an earlier zip is not reused when
				// this zip has none.
				records = new List<Record100SyncRequest>();

				// The zip stays open for reading until every entry and the SyncHistory writes are
				// done; the finished message is queued only after it closes.
				using (ZipStorer zip = ZipStorer.Open(_zipFile, FileAccess.Read))
				{

					// Reads the entry list from the zip's central directory. Both the manifest
					// lookup and the main loop use this list.
					List<ZipStorer.ZipFileEntry> entries = zip.ReadCentralDir();
					string json = string.Empty;
					// Set to true only when the manifest entry exists, has content and decodes to
					// non-blank JSON. It gates both the manifest comparison in each dataset and
					// the final SyncHistory writes.
					bool haveCounts = false;
					// The manifest is found by a case-insensitive substring match on its entry
					// name.
					var entryRecs = entries.FirstOrDefault(d => d.FilenameInZip.ToLower().Contains("responserecordlist"));
					// Only a manifest entry with a positive size is read; otherwise records stays
					// empty and haveCounts stays false.
					if(!entryRecs.Equals(null) && entryRecs.FileSize > 0){
						using (MemoryStream recStream = new MemoryStream ()) {
							zip.ExtractFile (entryRecs, recStream);
							if (recStream != null && recStream.Length > 0) {
								// The manifest bytes are decoded as UTF-8 JSON before
								// deserializing.
								json = Encoding.UTF8.GetString (recStream.ToArray ());
								if (!string.IsNullOrWhiteSpace (json)) {
									// Each element carries a CompanyCode plus Last*Load and
									// Last*Sync stamps for the datasets handled below.
									records = JsonConvert.DeserializeObject<List<Record100SyncRequest>>(json);
									haveCounts = true;
								}
							}
						}
					}

					// Entries are handled in central directory order. This matters for sales order
					// items, order tier rows and purchase order items, whose saves delete rows
					// with no matching parent order, so the parent entry needs to come first for
					// those rows to survive.
					foreach (ZipStorer.ZipFileEntry entry in entries)
					{
						// The manifest was already read above, so entries whose name starts with
						// it are skipped here.
						if (entry.FilenameInZip.ToLower ().StartsWith ("responserecordlist")) {
							continue;
						}
						// Reports the entry name before its content is read, through the shared
						// message object.
						_message.Message = string.Format("processing {0}...", entry.FilenameInZip);
						Device.BeginInvokeOnMainThread (() => {
							MessagingCenter.Send(_message, "DownloadBuildMessage");
						});

						// Entry names are split on underscores. The first part selects the
						// dataset, the second is compared with "0" to allow clearing the table,
						// and the third names the company. For "item_0_abc.json" this gives
						// dataset "item", second part "0" and company "ABC".
						string [] names = entry.FilenameInZip.Split ('_');
						if (names.Length > 2) {
							// Upper-casing happens before the replace, so a lower-case ".json"
							// suffix is stripped too. A name with two or fewer parts keeps the
							// company from the previous entry or from the constructor.
							_companyCode = names [2].ToUpper().Replace(".JSON", "");
						}
						// A failure for this entry, including a failed extract, is caught below so
						// the remaining entries are still processed.
						try{
							using (MemoryStream stream = new MemoryStream())
							{
								// The whole entry is decompressed into a memory stream before
								// decoding.
								zip.ExtractFile(entry, stream);
								// Rewinds after extraction; ToArray copies the whole buffer
								// whatever the position is.
								stream.Position = 0;
								json = Encoding.UTF8.GetString (stream.ToArray ());
								// The dataset key is the lower-cased first part. An entry whose
								// key matches no case is extracted and then ignored.
								string dataset = names [0].ToLower ();
								switch (dataset) {
								// Each case follows the same steps: deserialize the entry into
								// _sync100Records and stop if it is empty, look up the SyncHistory
								// date for this company and dataset, decide whether to reload,
								// save, then clear the shared list.
								case "item":
									{
										try{
											// Each element wraps one entity as a JSON string
											// together with its ID and delete flag;
											// SaveDataToDatabase turns these into typed rows.
											_sync100Records = JsonConvert.DeserializeObject<List<Sync100Record>> (json);
											// An empty entry saves nothing and writes no log entry
											// or progress message.
											if (_sync100Records.Count > 0) {
												_message.Message = string.Format("processing {0} {1}s...", _sync100Records.Count, dataset);
												Device.BeginInvokeOnMainThread (() => {
													MessagingCenter.Send(_message, "DownloadBuildMessage");
												});
												_reload = false; // try without reload first...
												// Looks up the SyncDate stored for this company,
												// dataset and the Synchronized sync type. A result
												// of 0 is treated as never synchronized.
												var lastSynced = await _dataService.ExecuteLongAsync ("select SyncDate from SyncHistory where CompanyCode = ? and DataSet = ? and SyncType = ?", _companyCode, dataset, (int)SyncType.Synchronized);
												// No stored date for this dataset means a full
												// reload.
												_reload = lastSynced == 0;
												// With a stored date and a manifest, reload happens
												// only when the manifest's load stamp is newer. For
												// example, if SyncHistory holds 100 and LastItemLoad
												// is 150, then _reload is true. After the run
												// SyncHistory holds 150, so a later manifest that
												// still says 150 keeps _reload false and merges
												// instead.
												if (!_reload && haveCounts) {
													// Manifest entries are matched by company code,
													// ignoring case. A company missing from the manifest
													// keeps _reload false.
													var rec = records.FirstOrDefault (r => r.CompanyCode.Equals (_companyCode, StringComparison.InvariantCultureIgnoreCase));
													if (rec != null) {
														_reload = lastSynced < rec.LastItemLoad;
													}
												}
												// Clearing the table also requires the entry name's
												// second part to be exactly "0". Of
												// "item_0_ABC.json" and "item_1_ABC.json", only the
												// first can wipe existing Item rows, and the second
												// adds to what it loaded.
												await SaveItemsToDatabase (_companyCode, _reload && names [1] == "0");
												// Emptied before the next entry so the shared list
												// never carries rows into another dataset.
												_sync100Records.Clear ();
											}
										}catch(Exception ex){
											// Errors for one dataset are logged and sent as a
											// plain string on the DownloadBuildMessage channel.
											// Because the sender is a string, only subscribers
											// registered for string senders receive them. An entry
											// name without an underscore makes names[1] throw, and
											// that also ends up here.
											Console.WriteLine (ex.Message);
											Device.BeginInvokeOnMainThread (() => {
												MessagingCenter.Send(string.Format("Dataset: {0} Error: {1}", dataset, ex.Message), "DownloadBuildMessage");
											});
										}
									}
									break;
								// Alias items use the same flow as items, comparing against
								// LastAliasItemLoad.
								case "aliasitem":
									{
										try{
											_sync100Records = JsonConvert.DeserializeObject<List<Sync100Record>> (json);
											if (_sync100Records.Count > 0) {
												_message.Message = string.Format("processing {0} {1}s...", _sync100Records.Count, dataset);
												Device.BeginInvokeOnMainThread (() => {
													MessagingCenter.Send(_message, "DownloadBuildMessage");
												});
												_reload = false; // try without reload first...
												var lastSynced = await _dataService.ExecuteLongAsync ("select SyncDate from SyncHistory where CompanyCode = ? and DataSet = ? and SyncType = ?", _companyCode, dataset, (int)SyncType.Synchronized);
												_reload = lastSynced == 0;
												if (!_reload && haveCounts) {
													var rec = records.FirstOrDefault (r => r.CompanyCode.Equals (_companyCode, StringComparison.InvariantCultureIgnoreCase));
													if (rec != null) {
														_reload = lastSynced < rec.LastAliasItemLoad;
													}
												}
												// Saves into the AliasItem table through the desktop
												// data access type aliased at the top of the file.
												await SaveAliasItemsToDatabase (_companyCode, _reload && names [1] == "0");
												_sync100Records.Clear ();
											}
										}catch(Exception ex){
											Console.WriteLine (ex.Message);
											Device.BeginInvokeOnMainThread (() => {
												MessagingCenter.Send(string.Format("Dataset: {0} Error: {1}", dataset, ex.Message), "DownloadBuildMessage");
											});
										}
									}
									break;
								// Item warehouse rows, compared against LastItemWarehouseLoad.
								case "itemwarehouse":
									{
										try{
											_sync100Records = JsonConvert.DeserializeObject<List<Sync100Record>> (json);
											if (_sync100Records.Count > 0) {
												_message.Message = string.Format("processing {0} {1}s...", _sync100Records.Count, dataset);
												Device.BeginInvokeOnMainThread (() => {
													MessagingCenter.Send(_message, "DownloadBuildMessage");
												});
												_reload = false; // try without reload first...
												var lastSynced = await _dataService.ExecuteLongAsync ("select SyncDate from SyncHistory where CompanyCode = ? and DataSet = ? and SyncType = ?", _companyCode, dataset, (int)SyncType.Synchronized);
												_reload = lastSynced == 0;
												if (!_reload && haveCounts) {
													var rec = records.FirstOrDefault (r => r.CompanyCode.Equals (_companyCode, StringComparison.InvariantCultureIgnoreCase));
													if (rec != null) {
														_reload = lastSynced < rec.LastItemWarehouseLoad;
													}
												}
												await SaveItemWarehousesToDatabase (_companyCode, _reload && names [1] == "0");
												_sync100Records.Clear ();
											}
										}catch(Exception ex){
											Console.WriteLine (ex.Message);
											Device.BeginInvokeOnMainThread (() => {
												MessagingCenter.Send(string.Format("Dataset: {0} Error: {1}", dataset, ex.Message), "DownloadBuildMessage");
											});
										}
									}
									break;
								// Lot and serial rows, compared against LastItemLotSerialLoad and
								// saved to the ItemLotSerial table.
								case "itemlotserial":
									{
										try{
											_sync100Records = JsonConvert.DeserializeObject<List<Sync100Record>> (json);
											if (_sync100Records.Count > 0) {
												_message.Message = string.Format("processing {0} {1}s...", _sync100Records.Count, dataset);
												Device.BeginInvokeOnMainThread (() => {
													MessagingCenter.Send(_message, "DownloadBuildMessage");
												});
												_reload = false; // try without reload first...
												var lastSynced = await _dataService.ExecuteLongAsync ("select SyncDate from SyncHistory where CompanyCode = ? and DataSet = ? and SyncType = ?", _companyCode, dataset, (int)SyncType.Synchronized);
												_reload = lastSynced == 0;
												if (!_reload && haveCounts) {
													var rec = records.FirstOrDefault (r => r.CompanyCode.Equals (_companyCode, StringComparison.InvariantCultureIgnoreCase));
													if (rec != null) {
														_reload = lastSynced < rec.LastItemLotSerialLoad;
													}
												}
												await SaveItemLotSerialsToDatabase (_companyCode, _reload && names [1] == "0");
												_sync100Records.Clear ();
											}
										}catch(Exception ex){
											Console.WriteLine (ex.Message);
											Device.BeginInvokeOnMainThread (() => {
												MessagingCenter.Send(string.Format("Dataset: {0} Error: {1}", dataset, ex.Message), "DownloadBuildMessage");
											});
										}
									}
									break;								
								// Freeze rows are stored in the FreezeItem table, while the
								// dataset key and the SyncHistory name stay "itemfreeze".
								case "itemfreeze":
									{
										try{
											_sync100Records = JsonConvert.DeserializeObject<List<Sync100Record>> (json);
											if (_sync100Records.Count > 0) {
												_message.Message = string.Format("processing {0} {1}s...", _sync100Records.Count, dataset);
												Device.BeginInvokeOnMainThread (() => {
													MessagingCenter.Send(_message, "DownloadBuildMessage");
												});
												_reload = false; // try without reload first...
												var lastSynced = await _dataService.ExecuteLongAsync ("select SyncDate from SyncHistory where CompanyCode = ? and DataSet = ? and SyncType = ?", _companyCode, dataset, (int)SyncType.Synchronized);
												_reload = lastSynced == 0;
												if (!_reload && haveCounts) {
													var rec = records.FirstOrDefault (r => r.CompanyCode.Equals (_companyCode, StringComparison.InvariantCultureIgnoreCase));
													if (rec != null) {
														_reload = lastSynced < rec.LastItemFreezeLoad;
													}
												}
												await SaveItemFreezeToDatabase (_companyCode, _reload && names [1] == "0");
												_sync100Records.Clear ();
											}
										}catch(Exception ex){
											Console.WriteLine (ex.Message);
											Device.BeginInvokeOnMainThread (() => {
												MessagingCenter.Send(string.Format("Dataset: {0} Error: {1}", dataset, ex.Message), "DownloadBuildMessage");
											});
										}
									}
									break;
								// Pallets, compared against LastPalletLoad.
								case "pallet":
									{
										try{
											_sync100Records = JsonConvert.DeserializeObject<List<Sync100Record>> (json);
											if (_sync100Records.Count > 0) {
												_message.Message = string.Format("processing {0} {1}s...", _sync100Records.Count, dataset);
												Device.BeginInvokeOnMainThread (() => {
													MessagingCenter.Send(_message, "DownloadBuildMessage");
												});
												_reload = false; // try without reload first...
												var lastSynced = await _dataService.ExecuteLongAsync ("select SyncDate from SyncHistory where CompanyCode = ? and DataSet = ? and SyncType = ?", _companyCode, dataset, (int)SyncType.Synchronized);
												_reload = lastSynced == 0;
												if (!_reload && haveCounts) {
													var rec = records.FirstOrDefault (r => r.CompanyCode.Equals (_companyCode, StringComparison.InvariantCultureIgnoreCase));
													if (rec != null) {
														_reload = lastSynced < rec.LastPalletLoad;
													}
												}
												await SavePalletsToDatabase (_companyCode, _reload && names [1] == "0");
												_sync100Records.Clear ();
											}
										}catch(Exception ex){
											Console.WriteLine (ex.Message);
											Device.BeginInvokeOnMainThread (() => {
												MessagingCenter.Send(string.Format("Dataset: {0} Error: {1}", dataset, ex.Message), "DownloadBuildMessage");
											});
										}
									}
									break;
								// The "multibin" dataset is compared against LastBinLoad and saved
								// to the MultiBin table.
								case "multibin":
									{
										try{
											_sync100Records = JsonConvert.DeserializeObject<List<Sync100Record>> (json);
											if (_sync100Records.Count > 0) {
												_message.Message = string.Format("processing {0} {1}s...", _sync100Records.Count, dataset);
												Device.BeginInvokeOnMainThread (() => {
													MessagingCenter.Send(_message, "DownloadBuildMessage");
												});
												_reload = false; // try without reload first...
												var lastSynced = await _dataService.ExecuteLongAsync ("select SyncDate from SyncHistory where CompanyCode = ? and DataSet = ? and SyncType = ?", _companyCode, dataset, (int)SyncType.Synchronized);
												_reload = lastSynced == 0;
												if (!_reload && haveCounts) {
													var rec = records.FirstOrDefault (r => r.CompanyCode.Equals (_companyCode, StringComparison.InvariantCultureIgnoreCase));
													if (rec != null) {
														_reload = lastSynced < rec.LastBinLoad;
													}
												}
												await SaveBinsToDatabase (_companyCode, _reload && names [1] == "0");
												_sync100Records.Clear ();
											}
										}catch(Exception ex){
											Console.WriteLine (ex.Message);
											Device.BeginInvokeOnMainThread (() => {
												MessagingCenter.Send(string.Format("Dataset: {0} Error: {1}", dataset, ex.Message), "DownloadBuildMessage");
											});
										}
									}
									break;
								// Sales order headers, compared against LastSalesOrderLoad. The
								// order item and order tier saves keep child rows only where they
								// match these headers' IDs.
								case "salesorder":
									{
										try{
											_sync100Records = JsonConvert.DeserializeObject<List<Sync100Record>> (json);
											if (_sync100Records.Count > 0) {
												_message.Message = string.Format("processing {0} {1}s...", _sync100Records.Count, dataset);
												Device.BeginInvokeOnMainThread (() => {
													MessagingCenter.Send(_message, "DownloadBuildMessage");
												});
												_reload = false; // try without reload first...
												var lastSynced = await _dataService.ExecuteLongAsync ("select SyncDate from SyncHistory where CompanyCode = ? and DataSet = ? and SyncType = ?", _companyCode, dataset, (int)SyncType.Synchronized);
												_reload = lastSynced == 0;
												if (!_reload && haveCounts) {
													var rec = records.FirstOrDefault (r => r.CompanyCode.Equals (_companyCode, StringComparison.InvariantCultureIgnoreCase));
													if (rec != null) {
														_reload = lastSynced < rec.LastSalesOrderLoad;
													}
												}
												await SaveOrdersToDatabase (_companyCode, _reload && names [1] == "0");
												_sync100Records.Clear ();
											}
										}catch(Exception ex){
											Console.WriteLine (ex.Message);
											Device.BeginInvokeOnMainThread (() => {
												MessagingCenter.Send(string.Format("Dataset: {0} Error: {1}", dataset, ex.Message), "DownloadBuildMessage");
											});
										}
									}
									break;
								// Sales order items. This case and those after it look up
								// SyncHistory without a SyncType condition, except unitofmeasure
								// and purchaseorder.
								case "salesorderitem":
									{
										try{
											_sync100Records = JsonConvert.DeserializeObject<List<Sync100Record>> (json);
											if (_sync100Records.Count > 0) {
												_message.Message = string.Format("processing {0} {1}s...", _sync100Records.Count, dataset);
												Device.BeginInvokeOnMainThread (() => {
													MessagingCenter.Send(_message, "DownloadBuildMessage");
												});
												_reload = false; // try without reload first...
												// Without the SyncType condition, rows of both the
												// Synchronized and Local types match, because the
												// final writes store both for this dataset.
												var lastSynced = await _dataService.ExecuteLongAsync ("select SyncDate from SyncHistory where CompanyCode = ? and DataSet = ?", _companyCode, dataset);
												_reload = lastSynced == 0;
												if (!_reload && haveCounts) {
													var rec = records.FirstOrDefault (r => r.CompanyCode.Equals (_companyCode, StringComparison.InvariantCultureIgnoreCase));
													if (rec != null) {
														_reload = lastSynced < rec.LastSalesOrderItemLoad;
													}
												}
												// After saving, SaveOrderItemsToDatabase also
												// removes items whose SalesOrderNo has no SalesOrder
												// row for this company.
												await SaveOrderItemsToDatabase (_companyCode, _reload && names [1] == "0");
												_sync100Records.Clear ();
											}
										}catch(Exception ex){
											Console.WriteLine (ex.Message);
											Device.BeginInvokeOnMainThread (() => {
												MessagingCenter.Send(string.Format("Dataset: {0} Error: {1}", dataset, ex.Message), "DownloadBuildMessage");
											});
										}
									}
									break;
								// Order tier distributions, compared against LastOrderTierLoad.
								case "ordertierdist":
									{
										try{
											_sync100Records = JsonConvert.DeserializeObject<List<Sync100Record>> (json);
											if (_sync100Records.Count > 0) {
												_message.Message = string.Format("processing {0} {1}s...", _sync100Records.Count, dataset);
												Device.BeginInvokeOnMainThread (() => {
													MessagingCenter.Send(_message, "DownloadBuildMessage");
												});
												_reload = false; // try without reload first...
												var lastSynced = await _dataService.ExecuteLongAsync ("select SyncDate from SyncHistory where CompanyCode = ? and DataSet = ?", _companyCode, dataset);
												_reload = lastSynced == 0;
												if (!_reload && haveCounts) {
													var rec = records.FirstOrDefault (r => r.CompanyCode.Equals (_companyCode, StringComparison.InvariantCultureIgnoreCase));
													if (rec != null) {
														_reload = lastSynced < rec.LastOrderTierLoad;
													}
												}
												// The save also removes tier rows whose SalesOrderNo
												// has no SalesOrder for this company.
												await SaveOrderTierDistToDatabase (_companyCode, _reload && names [1] == "0");
												_sync100Records.Clear ();
											}
										}catch(Exception ex){
											Console.WriteLine (ex.Message);
											Device.BeginInvokeOnMainThread (() => {
												MessagingCenter.Send(string.Format("Dataset: {0} Error: {1}", dataset, ex.Message), "DownloadBuildMessage");
											});
										}
									}
									break;
								// Invoice tier distributions, compared against
								// LastInvoiceTierLoad; no parent check follows their save.
								case "invoicetierdist":
									{
										try{
											_sync100Records = JsonConvert.DeserializeObject<List<Sync100Record>> (json);
											if (_sync100Records.Count > 0) {
												_message.Message = string.Format("processing {0} {1}s...", _sync100Records.Count, dataset);
												Device.BeginInvokeOnMainThread (() => {
													MessagingCenter.Send(_message, "DownloadBuildMessage");
												});
												_reload = false; // try without reload first...
												var lastSynced = await _dataService.ExecuteLongAsync ("select SyncDate from SyncHistory where CompanyCode = ? and DataSet = ?", _companyCode, dataset);
												_reload = lastSynced == 0;
												if (!_reload && haveCounts) {
													var rec = records.FirstOrDefault (r => r.CompanyCode.Equals (_companyCode, StringComparison.InvariantCultureIgnoreCase));
													if (rec != null) {
														_reload = lastSynced < rec.LastInvoiceTierLoad;
													}
												}
												await SaveInvoiceTierDistToDatabase (_companyCode, _reload && names [1] == "0");
												_sync100Records.Clear ();
											}
										}catch(Exception ex){
											Console.WriteLine (ex.Message);
											Device.BeginInvokeOnMainThread (() => {
												MessagingCenter.Send(string.Format("Dataset: {0} Error: {1}", dataset, ex.Message), "DownloadBuildMessage");
											});
										}
									}
									break;
								// The entry key is "unitofmeasure", but SyncHistory uses
								// "unitsofmeasure", the name the final writes store.
								case "unitofmeasure":
									{
										try{
											_sync100Records = JsonConvert.DeserializeObject<List<Sync100Record>> (json);
											if (_sync100Records.Count > 0) {
												_message.Message = string.Format("processing {0} {1}s...", _sync100Records.Count, dataset);
												Device.BeginInvokeOnMainThread (() => {
													MessagingCenter.Send(_message, "DownloadBuildMessage");
												});
												_reload = false; // try without reload first...
												// This literal is what ties the lookup to the row
												// written from LastUnitOfMeasureLoad at the end of
												// the run.
												var lastSynced = await _dataService.ExecuteLongAsync ("select SyncDate from SyncHistory where CompanyCode = ? and DataSet = ? and SyncType = ?", _companyCode, "unitsofmeasure", (int)SyncType.Synchronized);
												_reload = lastSynced == 0;
												if (!_reload && haveCounts) {
													var rec = records.FirstOrDefault (r => r.CompanyCode.Equals (_companyCode, StringComparison.InvariantCultureIgnoreCase));
													if (rec != null) {
														_reload = lastSynced < rec.LastUnitOfMeasureLoad;
													}
												}
												await SaveUnitsOfMeasureToDatabase (_companyCode, _reload && names [1] == "0");
												_sync100Records.Clear ();
											}
										}catch(Exception ex){
											Console.WriteLine (ex.Message);
											Device.BeginInvokeOnMainThread (() => {
												MessagingCenter.Send(string.Format("Dataset: {0} Error: {1}", dataset, ex.Message), "DownloadBuildMessage");
											});
										}
									}
									break;
								// Purchase order headers, compared against LastPurchaseOrderLoad
								// with the Synchronized condition.
								case "purchaseorder":
									{
										try{
											_sync100Records = JsonConvert.DeserializeObject<List<Sync100Record>> (json);
											if (_sync100Records.Count > 0) {
												_message.Message = string.Format("processing {0} {1}s...", _sync100Records.Count, dataset);
												Device.BeginInvokeOnMainThread (() => {
													MessagingCenter.Send(_message, "DownloadBuildMessage");
												});
												_reload = false; // try without reload first...
												var lastSynced = await _dataService.ExecuteLongAsync ("select SyncDate from SyncHistory where CompanyCode = ? and DataSet = ? and SyncType = ?", _companyCode, dataset, (int)SyncType.Synchronized);
												_reload = lastSynced == 0;
												if (!_reload && haveCounts) {
													var rec = records.FirstOrDefault (r => r.CompanyCode.Equals (_companyCode, StringComparison.InvariantCultureIgnoreCase));
													if (rec != null) {
														_reload = lastSynced < rec.LastPurchaseOrderLoad;
													}
												}
												await SavePurchaseOrdersToDatabase (_companyCode, _reload && names [1] == "0");
												_sync100Records.Clear ();
											}
										}catch(Exception ex){
											Console.WriteLine (ex.Message);
											Device.BeginInvokeOnMainThread (() => {
												MessagingCenter.Send(string.Format("Dataset: {0} Error: {1}", dataset, ex.Message), "DownloadBuildMessage");
											});
										}
									}
									break;
								// Purchase order items, compared against
								// LastPurchaseOrderItemLoad.
								case "purchaseorderitem":
									{
										try{
											_sync100Records = JsonConvert.DeserializeObject<List<Sync100Record>> (json);
											if (_sync100Records.Count > 0) {
												_message.Message = string.Format("processing {0} {1}s...", _sync100Records.Count, dataset);
												Device.BeginInvokeOnMainThread (() => {
													MessagingCenter.Send(_message, "DownloadBuildMessage");
												});
												_reload = false; // try without reload first...
												var lastSynced = await _dataService.ExecuteLongAsync ("select SyncDate from SyncHistory where CompanyCode = ? and DataSet = ?", _companyCode, dataset);
												_reload = lastSynced == 0;
												if (!_reload && haveCounts) {
													var rec = records.FirstOrDefault (r => r.CompanyCode.Equals (_companyCode, StringComparison.InvariantCultureIgnoreCase));
													if (rec != null) {
														_reload = lastSynced < rec.LastPurchaseOrderItemLoad;
													}
												}
												// The save also removes items whose PurchaseOrderNo
												// has no PurchaseOrder for this company, so purchase
												// orders need to be saved first.
												await SavePurchaseOrderItemsToDatabase (_companyCode, _reload && names [1] == "0");
												_sync100Records.Clear ();
											}
										}catch(Exception ex){
											Console.WriteLine (ex.Message);
											Device.BeginInvokeOnMainThread (() => {
												MessagingCenter.Send(string.Format("Dataset: {0} Error: {1}", dataset, ex.Message), "DownloadBuildMessage");
											});
										}
									}
									break;												
								// Job master rows, compared against LastJobMasterLoad.
								case "jobmaster":
									{
										try{
											_sync100Records = JsonConvert.DeserializeObject<List<Sync100Record>> (json);
											if (_sync100Records.Count > 0) {
												_message.Message = string.Format("processing {0} {1}s...", _sync100Records.Count, dataset);
												Device.BeginInvokeOnMainThread (() => {
													MessagingCenter.Send(_message, "DownloadBuildMessage");
												});
												_reload = false; // try without reload first...
												var lastSynced = await _dataService.ExecuteLongAsync ("select SyncDate from SyncHistory where CompanyCode = ? and DataSet = ?", _companyCode, dataset);
												_reload = lastSynced == 0;
												if (!_reload && haveCounts) {
													var rec = records.FirstOrDefault (r => r.CompanyCode.Equals (_companyCode, StringComparison.InvariantCultureIgnoreCase));
													if (rec != null) {
														_reload = lastSynced < rec.LastJobMasterLoad;
													}
												}
												await SaveJobMasterToDatabase (_companyCode, _reload && names [1] == "0");
												_sync100Records.Clear ();
											}
										}catch(Exception ex){
											Console.WriteLine (ex.Message);
											Device.BeginInvokeOnMainThread (() => {
												MessagingCenter.Send(string.Format("Dataset: {0} Error: {1}", dataset, ex.Message), "DownloadBuildMessage");
											});
										}
									}
									break;
								// Cost codes use the key "costcode" but are saved to the CostCodes
								// table.
								case "costcode":
									{
										try{
											_sync100Records = JsonConvert.DeserializeObject<List<Sync100Record>> (json);
											if (_sync100Records.Count > 0) {
												_message.Message = string.Format("processing {0} {1}s...", _sync100Records.Count, dataset);
												Device.BeginInvokeOnMainThread (() => {
													MessagingCenter.Send(_message, "DownloadBuildMessage");
												});
												_reload = false; // try without reload first...
												var lastSynced = await _dataService.ExecuteLongAsync ("select SyncDate from SyncHistory where CompanyCode = ? and DataSet = ?", _companyCode, dataset);
												_reload = lastSynced == 0;
												if (!_reload && haveCounts) {
													var rec = records.FirstOrDefault (r => r.CompanyCode.Equals (_companyCode, StringComparison.InvariantCultureIgnoreCase));
													if (rec != null) {
														_reload = lastSynced < rec.LastCostCodeLoad;
													}
												}
												await SaveCostCodeToDatabase (_companyCode, _reload && names [1] == "0");
												_sync100Records.Clear ();
											}
										}catch(Exception ex){
											Console.WriteLine (ex.Message);
											Device.BeginInvokeOnMainThread (() => {
												MessagingCenter.Send(string.Format("Dataset: {0} Error: {1}", dataset, ex.Message), "DownloadBuildMessage");
											});
										}
									}
									break;
								// Product lines, compared against LastProductLineLoad.
								case "productline":
									{
										try{
											_sync100Records = JsonConvert.DeserializeObject<List<Sync100Record>> (json);
											if (_sync100Records.Count > 0) {
												_message.Message = string.Format("processing {0} {1}s...", _sync100Records.Count, dataset);
												Device.BeginInvokeOnMainThread (() => {
													MessagingCenter.Send(_message, "DownloadBuildMessage");
												});
												_reload = false; // try without reload first...
												var lastSynced = await _dataService.ExecuteLongAsync ("select SyncDate from SyncHistory where CompanyCode = ? and DataSet = ?", _companyCode, dataset);
												_reload = lastSynced == 0;
												if (!_reload && haveCounts) {
													var rec = records.FirstOrDefault (r => r.CompanyCode.Equals (_companyCode, StringComparison.InvariantCultureIgnoreCase));
													if (rec != null) {
														_reload = lastSynced < rec.LastProductLineLoad;
													}
												}
												await SaveProductLineToDatabase (_companyCode, _reload && names [1] == "0");
												_sync100Records.Clear ();
											}
										}catch(Exception ex){
											Console.WriteLine (ex.Message);
											Device.BeginInvokeOnMainThread (() => {
												MessagingCenter.Send(string.Format("Dataset: {0} Error: {1}", dataset, ex.Message), "DownloadBuildMessage");
											});
										}
									}
									break;
								// General ledger accounts, compared against LastGlAccountLoad and
								// saved to GLAccount.
								case "glaccount":
									{
										try{
											_sync100Records = JsonConvert.DeserializeObject<List<Sync100Record>> (json);
											if (_sync100Records.Count > 0) {
												_message.Message = string.Format("processing {0} {1}s...", _sync100Records.Count, dataset);
												Device.BeginInvokeOnMainThread (() => {
													MessagingCenter.Send(_message, "DownloadBuildMessage");
												});
												_reload = false; // try without reload first...
												var lastSynced = await _dataService.ExecuteLongAsync ("select SyncDate from SyncHistory where CompanyCode = ? and DataSet = ?", _companyCode, dataset);
												_reload = lastSynced == 0;
												if (!_reload && haveCounts) {
													var rec = records.FirstOrDefault (r => r.CompanyCode.Equals (_companyCode, StringComparison.InvariantCultureIgnoreCase));
													if (rec != null) {
														_reload = lastSynced < rec.LastGlAccountLoad;
													}
												}
												await SaveGLAccountToDatabase (_companyCode, _reload && names [1] == "0");
												_sync100Records.Clear ();
											}
										}catch(Exception ex){
											Console.WriteLine (ex.Message);
											Device.BeginInvokeOnMainThread (() => {
												MessagingCenter.Send(string.Format("Dataset: {0} Error: {1}", dataset, ex.Message), "DownloadBuildMessage");
											});
										}
									}
									break;
								}
							}					
							

						}catch(Exception ex3){
							// Reached when extracting or decoding the entry fails; the loop then
							// continues with the next entry.
							System.Console.WriteLine ("Extracting files error: " + ex3.Message);
							Device.BeginInvokeOnMainThread (() => {
								MessagingCenter.Send("Extracting files error: " + ex3.Message, "DownloadBuildMessage");
							});
						}
					}

					// These stamps are written only after all entries are done, so every dataset
					// in this run was compared against the values stored by an earlier run.
					if(haveCounts){
						
						// Every company in the manifest gets written, including companies that
						// have no entry in this zip.
						foreach (var rec in records) {
							// Each pair is an upsert. The update's affected-row count is 0 when no
							// row exists for this company, dataset and sync type, and then the row
							// is inserted. Synchronized rows receive the Last*Load stamps that the
							// dataset cases compare against.
							if (await _dataService.ExecuteQuery ("update SyncHistory set SyncDate = ? where CompanyCode = ? and DataSet = ? and SyncType = ?", rec.LastItemLoad, rec.CompanyCode, "item", (int)SyncType.Synchronized) == 0) {
								await  _dataService.ExecuteQuery ("insert into  SyncHistory (SyncDate, CompanyCode, DataSet, SyncType) values( ? , ? , ?, ?)", rec.LastItemLoad, rec.CompanyCode, "item", (int)SyncType.Synchronized);
							}
							if (await _dataService.ExecuteQuery ("update SyncHistory set SyncDate = ? where CompanyCode = ? and DataSet = ? and SyncType = ?", rec.LastAliasItemLoad, rec.CompanyCode, "aliasitem", (int)SyncType.Synchronized) == 0) {
								await  _dataService.ExecuteQuery ("insert into  SyncHistory (SyncDate, CompanyCode, DataSet, SyncType) values( ? , ? , ?, ?)", rec.LastAliasItemLoad, rec.CompanyCode, "aliasitem", (int)SyncType.Synchronized);
							}
							if (await _dataService.ExecuteQuery ("update SyncHistory set SyncDate = ? where CompanyCode = ? and DataSet = ? and SyncType = ?", rec.LastItemWarehouseLoad, rec.CompanyCode, "itemwarehouse", (int)SyncType.Synchronized) == 0) {
								await  _dataService.ExecuteQuery ("insert into  SyncHistory (SyncDate, CompanyCode, DataSet, SyncType) values( ? , ? , ?, ?)", rec.LastItemWarehouseLoad, rec.CompanyCode, "itemwarehouse", (int)SyncType.Synchronized);
							}
							if (await _dataService.ExecuteQuery ("update SyncHistory set SyncDate = ? where CompanyCode = ? and DataSet = ? and SyncType = ?", rec.LastItemFreezeLoad, rec.CompanyCode, "itemfreeze", (int)SyncType.Synchronized) == 0) {
								await  _dataService.ExecuteQuery ("insert into  SyncHistory (SyncDate, CompanyCode, DataSet, SyncType) values( ? , ? , ?, ?)", rec.LastItemFreezeLoad, rec.CompanyCode, "itemfreeze", (int)SyncType.Synchronized);
							}
							if (await _dataService.ExecuteQuery ("update SyncHistory set SyncDate = ? where CompanyCode = ? and DataSet = ? and SyncType = ?", rec.LastItemLotSerialLoad, rec.CompanyCode, "itemlotserial", (int)SyncType.Synchronized) == 0) {
								await  _dataService.ExecuteQuery ("insert into  SyncHistory (SyncDate, CompanyCode, DataSet, SyncType) values( ? , ? , ?, ?)", rec.LastItemLotSerialLoad, rec.CompanyCode, "itemlotserial", (int)SyncType.Synchronized);
							}
							// The multibin row stores LastBinLoad, the stamp its case compares
							// against.
							if (await _dataService.ExecuteQuery ("update SyncHistory set SyncDate = ? where CompanyCode = ? and DataSet = ? and SyncType = ?", rec.LastBinLoad, rec.CompanyCode, "multibin", (int)SyncType.Synchronized) == 0) {
								await  _dataService.ExecuteQuery ("insert into  SyncHistory (SyncDate, CompanyCode, DataSet, SyncType) values( ? , ? , ?, ?)", rec.LastBinLoad, rec.CompanyCode, "multibin", (int)SyncType.Synchronized);
							}
							if (await _dataService.ExecuteQuery ("update SyncHistory set SyncDate = ? where CompanyCode = ? and DataSet = ? and SyncType = ?", rec.LastPalletLoad, rec.CompanyCode, "pallet", (int)SyncType.Synchronized) == 0) {
								await  _dataService.ExecuteQuery ("insert into  SyncHistory (SyncDate, CompanyCode, DataSet, SyncType) values( ? , ? , ?, ?)", rec.LastPalletLoad, rec.CompanyCode, "pallet", (int)SyncType.Synchronized);
							}
							// Stored under "unitsofmeasure", the key the unitofmeasure case looks
							// up.
							if (await _dataService.ExecuteQuery ("update SyncHistory set SyncDate = ? where CompanyCode = ? and DataSet = ? and SyncType = ?", rec.LastUnitOfMeasureLoad, rec.CompanyCode, "unitsofmeasure", (int)SyncType.Synchronized) == 0) {
								await  _dataService.ExecuteQuery ("insert into  SyncHistory (SyncDate, CompanyCode, DataSet, SyncType) values( ? , ? , ?, ?)", rec.LastUnitOfMeasureLoad, rec.CompanyCode, "unitsofmeasure", (int)SyncType.Synchronized);
							}
							if (await _dataService.ExecuteQuery ("update SyncHistory set SyncDate = ? where CompanyCode = ? and DataSet = ? and SyncType = ?", rec.LastSalesOrderLoad, rec.CompanyCode, "salesorder", (int)SyncType.Synchronized) == 0) {
								await  _dataService.ExecuteQuery ("insert into  SyncHistory (SyncDate, CompanyCode, DataSet, SyncType) values( ? , ? , ?, ?)", rec.LastSalesOrderLoad, rec.CompanyCode, "salesorder", (int)SyncType.Synchronized);
							}
							if (await _dataService.ExecuteQuery ("update SyncHistory set SyncDate = ? where CompanyCode = ? and DataSet = ? and SyncType = ?", rec.LastSalesOrderItemLoad, rec.CompanyCode, "salesorderitem", (int)SyncType.Synchronized) == 0) {
								await  _dataService.ExecuteQuery ("insert into  SyncHistory (SyncDate, CompanyCode, DataSet, SyncType) values( ? , ? , ?, ?)", rec.LastSalesOrderItemLoad, rec.CompanyCode, "salesorderitem", (int)SyncType.Synchronized);
							}
							if (await _dataService.ExecuteQuery ("update SyncHistory set SyncDate = ? where CompanyCode = ? and DataSet = ? and SyncType = ?", rec.LastOrderTierLoad, rec.CompanyCode, "ordertierdist", (int)SyncType.Synchronized) == 0) {
								await  _dataService.ExecuteQuery ("insert into  SyncHistory (SyncDate, CompanyCode, DataSet, SyncType) values( ? , ? , ?, ?)", rec.LastOrderTierLoad, rec.CompanyCode, "ordertierdist", (int)SyncType.Synchronized);
							}
							if (await _dataService.ExecuteQuery ("update SyncHistory set SyncDate = ? where CompanyCode = ? and DataSet = ? and SyncType = ?", rec.LastPurchaseOrderLoad, rec.CompanyCode, "purchaseorder", (int)SyncType.Synchronized) == 0) {
								await  _dataService.ExecuteQuery ("insert into  SyncHistory (SyncDate, CompanyCode, DataSet, SyncType) values( ? , ? , ?, ?)", rec.LastPurchaseOrderLoad, rec.CompanyCode, "purchaseorder", (int)SyncType.Synchronized);
							}
							if (await _dataService.ExecuteQuery ("update SyncHistory set SyncDate = ? where CompanyCode = ? and DataSet = ? and SyncType = ?", rec.LastPurchaseOrderItemLoad, rec.CompanyCode, "purchaseorderitem", (int)SyncType.Synchronized) == 0) {
								await  _dataService.ExecuteQuery ("insert into  SyncHistory (SyncDate, CompanyCode, DataSet, SyncType) values( ? , ? , ?, ?)", rec.LastPurchaseOrderItemLoad, rec.CompanyCode, "purchaseorderitem", (int)SyncType.Synchronized);
							}
							//Sync Type 1
							if (await _dataService.ExecuteQuery ("update SyncHistory set SyncDate = ? where CompanyCode = ? and DataSet = ? and SyncType = ?", rec.LastItemSync, rec.CompanyCode, "item", (int)SyncType.Local) == 0) {
								await  _dataService.ExecuteQuery ("insert into  SyncHistory (SyncDate, CompanyCode, DataSet, SyncType) values( ? , ? , ?, ?)", rec.LastItemSync, rec.CompanyCode, "item", (int)SyncType.Local);
							}
							// Like the item row just above, rows of the Local sync type take the
							// manifest's Last*Sync stamps under the same dataset names as the
							// Synchronized rows.
							if (await _dataService.ExecuteQuery ("update SyncHistory set SyncDate = ? where CompanyCode = ? and DataSet = ? and SyncType = ?", rec.LastAliasItemSync, rec.CompanyCode, "aliasitem", (int)SyncType.Local) == 0) {
								await  _dataService.ExecuteQuery ("insert into  SyncHistory (SyncDate, CompanyCode, DataSet, SyncType) values( ? , ? , ?, ?)", rec.LastAliasItemSync, rec.CompanyCode, "aliasitem", (int)SyncType.Local);
							}
							if (await _dataService.ExecuteQuery ("update SyncHistory set SyncDate = ? where CompanyCode = ? and DataSet = ? and SyncType = ?", rec.LastItemWarehouseSync, rec.CompanyCode, "itemwarehouse", (int)SyncType.Local) == 0) {
								await  _dataService.ExecuteQuery ("insert into  SyncHistory (SyncDate, CompanyCode, DataSet, SyncType) values( ? , ? , ?, ?)", rec.LastItemWarehouseSync, rec.CompanyCode, "itemwarehouse", (int)SyncType.Local);
							}
							if (await _dataService.ExecuteQuery ("update SyncHistory set SyncDate = ? where CompanyCode = ? and DataSet = ? and SyncType = ?", rec.LastItemFreezeSync, rec.CompanyCode, "itemfreeze", (int)SyncType.Local) == 0) {
								await  _dataService.ExecuteQuery ("insert into  SyncHistory (SyncDate, CompanyCode, DataSet, SyncType) values( ? , ? , ?, ?)", rec.LastItemFreezeSync, rec.CompanyCode, "itemfreeze", (int)SyncType.Local);
							}
							if (await _dataService.ExecuteQuery ("update SyncHistory set SyncDate = ? where CompanyCode = ? and DataSet = ? and SyncType = ?", rec.LastItemLotSerialSync, rec.CompanyCode, "itemlotserial", (int)SyncType.Local) == 0) {
								await  _dataService.ExecuteQuery ("insert into  SyncHistory (SyncDate, CompanyCode, DataSet, SyncType) values( ? , ? , ?, ?)", rec.LastItemLotSerialSync, rec.CompanyCode, "itemlotserial", (int)SyncType.Local);
							}
							if (await _dataService.ExecuteQuery ("update SyncHistory set SyncDate = ? where CompanyCode = ? and DataSet = ? and SyncType = ?", rec.LastBinSync, rec.CompanyCode, "multibin", (int)SyncType.Local) == 0) {
								await  _dataService.ExecuteQuery ("insert into  SyncHistory (SyncDate, CompanyCode, DataSet, SyncType) values( ? , ? , ?, ?)", rec.LastBinSync, rec.CompanyCode, "multibin", (int)SyncType.Local);
							}
							if (await _dataService.ExecuteQuery ("update SyncHistory set SyncDate = ? where CompanyCode = ? and DataSet = ? and SyncType = ?", rec.LastPalletSync, rec.CompanyCode, "pallet", (int)SyncType.Local) == 0) {
								await  _dataService.ExecuteQuery ("insert into  SyncHistory (SyncDate, CompanyCode, DataSet, SyncType) values( ? , ? , ?, ?)", rec.LastPalletSync, rec.CompanyCode, "pallet", (int)SyncType.Local);
							}
							if (await _dataService.ExecuteQuery ("update SyncHistory set SyncDate = ? where CompanyCode = ? and DataSet = ? and SyncType = ?", rec.LastUnitOfMeasureSync, rec.CompanyCode, "unitsofmeasure", (int)SyncType.Local) == 0) {
								await  _dataService.ExecuteQuery ("insert into  SyncHistory (SyncDate, CompanyCode, DataSet, SyncType) values( ? , ? , ?, ?)", rec.LastUnitOfMeasureSync, rec.CompanyCode, "unitsofmeasure", (int)SyncType.Local);
							}
							if (await _dataService.ExecuteQuery ("update SyncHistory set SyncDate = ? where CompanyCode = ? and DataSet = ? and SyncType = ?", rec.LastSalesOrderSync, rec.CompanyCode, "salesorder", (int)SyncType.Local) == 0) {
								await  _dataService.ExecuteQuery ("insert into  SyncHistory (SyncDate, CompanyCode, DataSet, SyncType) values( ? , ? , ?, ?)", rec.LastSalesOrderSync, rec.CompanyCode, "salesorder", (int)SyncType.Local);
							}
							if (await _dataService.ExecuteQuery ("update SyncHistory set SyncDate = ? where CompanyCode = ? and DataSet = ? and SyncType = ?", rec.LastSalesOrderItemSync, rec.CompanyCode, "salesorderitem", (int)SyncType.Local) == 0) {
								await  _dataService.ExecuteQuery ("insert into  SyncHistory (SyncDate, CompanyCode, DataSet, SyncType) values( ? , ? , ?, ?)", rec.LastSalesOrderItemSync, rec.CompanyCode, "salesorderitem", (int)SyncType.Local);
							}
							if (await _dataService.ExecuteQuery ("update SyncHistory set SyncDate = ? where CompanyCode = ? and DataSet = ? and SyncType = ?", rec.LastOrderTierSync, rec.CompanyCode, "ordertierdist", (int)SyncType.Local) == 0) {
								await  _dataService.ExecuteQuery ("insert into  SyncHistory (SyncDate, CompanyCode, DataSet, SyncType) values( ? , ? , ?, ?)", rec.LastOrderTierSync, rec.CompanyCode, "ordertierdist", (int)SyncType.Local);
							}
							if (await _dataService.ExecuteQuery ("update SyncHistory set SyncDate = ? where CompanyCode = ? and DataSet = ? and SyncType = ?", rec.LastPurchaseOrderSync, rec.CompanyCode, "purchaseorder", (int)SyncType.Local) == 0) {
								await  _dataService.ExecuteQuery ("insert into  SyncHistory (SyncDate, CompanyCode, DataSet, SyncType) values( ? , ? , ?, ?)", rec.LastPurchaseOrderSync, rec.CompanyCode, "purchaseorder", (int)SyncType.Local);
							}
							if (await _dataService.ExecuteQuery ("update SyncHistory set SyncDate = ? where CompanyCode = ? and DataSet = ? and SyncType = ?", rec.LastPurchaseOrderItemSync, rec.CompanyCode, "purchaseorderitem", (int)SyncType.Local) == 0) {
								await  _dataService.ExecuteQuery ("insert into  SyncHistory (SyncDate, CompanyCode, DataSet, SyncType) values( ? , ? , ?, ?)", rec.LastPurchaseOrderItemSync, rec.CompanyCode, "purchaseorderitem", (int)SyncType.Local);
							}
							// Job master, cost code, GL account, product line and invoice tier
							// data are written as a Local and Synchronized pair per dataset.
							if (await _dataService.ExecuteQuery ("update SyncHistory set SyncDate = ? where CompanyCode = ? and DataSet = ? and SyncType = ?", rec.LastJobMasterSync, rec.CompanyCode, "jobmaster", (int)SyncType.Local) == 0) {
								await  _dataService.ExecuteQuery ("insert into  SyncHistory (SyncDate, CompanyCode, DataSet, SyncType) values( ? , ? , ?, ?)", rec.LastJobMasterSync, rec.CompanyCode, "jobmaster", (int)SyncType.Local);
							}
							if (await _dataService.ExecuteQuery ("update SyncHistory set SyncDate = ? where CompanyCode = ? and DataSet = ? and SyncType = ?", rec.LastJobMasterLoad, rec.CompanyCode, "jobmaster", (int)SyncType.Synchronized) == 0) {
								await  _dataService.ExecuteQuery ("insert into  SyncHistory (SyncDate, CompanyCode, DataSet, SyncType) values( ? , ? , ?, ?)", rec.LastJobMasterLoad, rec.CompanyCode, "jobmaster", (int)SyncType.Synchronized);
							}
							if (await _dataService.ExecuteQuery ("update SyncHistory set SyncDate = ? where CompanyCode = ? and DataSet = ? and SyncType = ?", rec.LastCostCodeSync, rec.CompanyCode, "costcode", (int)SyncType.Local) == 0) {
								await  _dataService.ExecuteQuery ("insert into  SyncHistory (SyncDate, CompanyCode, DataSet, SyncType) values( ? , ? , ?, ?)", rec.LastCostCodeSync, rec.CompanyCode, "costcode", (int)SyncType.Local);
							}
							if (await _dataService.ExecuteQuery ("update SyncHistory set SyncDate = ? where CompanyCode = ? and DataSet = ? and SyncType = ?", rec.LastCostCodeLoad, rec.CompanyCode, "costcode", (int)SyncType.Synchronized) == 0) {
								await  _dataService.ExecuteQuery ("insert into  SyncHistory (SyncDate, CompanyCode, DataSet, SyncType) values( ? , ? , ?, ?)", rec.LastCostCodeLoad, rec.CompanyCode, "costcode", (int)SyncType.Synchronized);
							}
							if (await _dataService.ExecuteQuery ("update SyncHistory set SyncDate = ? where CompanyCode = ? and DataSet = ? and SyncType = ?", rec.LastGlAccountSync, rec.CompanyCode, "glaccount", (int)SyncType.Local) == 0) {
								await  _dataService.ExecuteQuery ("insert into  SyncHistory (SyncDate, CompanyCode, DataSet, SyncType) values( ? , ? , ?, ?)", rec.LastGlAccountSync, rec.CompanyCode, "glaccount", (int)SyncType.Local);
							}
							if (await _dataService.ExecuteQuery ("update SyncHistory set SyncDate = ? where CompanyCode = ? and DataSet = ? and SyncType = ?", rec.LastGlAccountLoad, rec.CompanyCode, "glaccount", (int)SyncType.Synchronized) == 0) {
								await  _dataService.ExecuteQuery ("insert into  SyncHistory (SyncDate, CompanyCode, DataSet, SyncType) values( ? , ? , ?, ?)", rec.LastGlAccountLoad, rec.CompanyCode, "glaccount", (int)SyncType.Synchronized);
							}
							if (await _dataService.ExecuteQuery ("update SyncHistory set SyncDate = ? where CompanyCode = ? and DataSet = ? and SyncType = ?", rec.LastProductLineSync, rec.CompanyCode, "productline", (int)SyncType.Local) == 0) {
								await  _dataService.ExecuteQuery ("insert into  SyncHistory (SyncDate, CompanyCode, DataSet, SyncType) values( ? , ? , ?, ?)", rec.LastProductLineSync, rec.CompanyCode, "productline", (int)SyncType.Local);
							}
							if (await _dataService.ExecuteQuery ("update SyncHistory set SyncDate = ? where CompanyCode = ? and DataSet = ? and SyncType = ?", rec.LastProductLineLoad, rec.CompanyCode, "productline", (int)SyncType.Synchronized) == 0) {
								await  _dataService.ExecuteQuery ("insert into  SyncHistory (SyncDate, CompanyCode, DataSet, SyncType) values( ? , ? , ?, ?)", rec.LastProductLineLoad, rec.CompanyCode, "productline", (int)SyncType.Synchronized);
							}
							if (await _dataService.ExecuteQuery ("update SyncHistory set SyncDate = ? where CompanyCode = ? and DataSet = ? and SyncType = ?", rec.LastInvoiceTierSync, rec.CompanyCode, "invoicetierdist", (int)SyncType.Local) == 0) {
								await  _dataService.ExecuteQuery ("insert into  SyncHistory (SyncDate, CompanyCode, DataSet, SyncType) values( ? , ? , ?, ?)", rec.LastInvoiceTierSync, rec.CompanyCode, "invoicetierdist", (int)SyncType.Local);
							}
							if (await _dataService.ExecuteQuery ("update SyncHistory set SyncDate = ? where CompanyCode = ? and DataSet = ? and SyncType = ?", rec.LastInvoiceTierLoad, rec.CompanyCode, "invoicetierdist", (int)SyncType.Synchronized) == 0) {
								await  _dataService.ExecuteQuery ("insert into  SyncHistory (SyncDate, CompanyCode, DataSet, SyncType) values( ? , ? , ?, ?)", rec.LastInvoiceTierLoad, rec.CompanyCode, "invoicetierdist", (int)SyncType.Synchronized);
							}
						}
					}

				}

				// Queued only after the zip is closed. A failure here is reported on the string
				// channel and does not change the result.
				try{
					// FilePath carries the name as passed in, not the personal-folder path held in
					// _zipFile.
					var message = new DownloadFinishedMessage() {
						FilePath = filename,
						Url = string.Empty
					};

					Device.BeginInvokeOnMainThread (() => {
						MessagingCenter.Send(message, "DownloadFinishedMessage");
					});
				}catch (Exception ex3) {
					Console.WriteLine ("Error deleting {0}", _zipFile);
					Device.BeginInvokeOnMainThread (() => {
						MessagingCenter.Send("Extracting deleting zip file:" + ex3.Message, "DownloadBuildMessage");
					});
				}
			}catch (Exception ex) {
				// An exception not caught per entry or per dataset lands here and makes the method
				// return false. Examples are failures opening the zip, reading the manifest or
				// writing SyncHistory.
				Console.WriteLine (ex.Message);
				Device.BeginInvokeOnMainThread (() => {
					MessagingCenter.Send("Main Extraction Error: " + ex.Message, "DownloadBuildMessage");
				});
				return false;
			}

			// True means the zip was opened and walked, not that every dataset loaded.
			return true;
		}

		/// <summary>
		/// When clearing, image files named by Item rows are deleted from the personal folder
		/// before the rows. Once DeleteAllRecords runs, those file names can no longer be read.
		/// </summary>
		async Task SaveItemsToDatabase(string companyCode, bool deleteOld = false){
			if (deleteOld) {
				// The query has no company condition, so images of Item rows for every company are
				// removed.
				var itemes = await _dataService.QueryString<FileNames>("select ImageFile as FileName from \"Item\" where \"ImageFile\" is not null");
				foreach (FileNames img in itemes) {
					try {
						var path = _fileService.PrependPersonalFolder (img.FileName);
						// A missing file is skipped, and any delete error is swallowed so one file
						// does not stop the load.
						if (System.IO.File.Exists (path)) {
							System.IO.File.Delete(path);
						}
					} catch {
					}
				}
			}
			// Item rows then follow the common path: optional delete, chunked save, then removal
			// of soft-deleted rows.
			await SaveDataToDatabase<Item> ("Item", deleteOld, companyCode);
		}

		/// <summary>
		/// Writes the current records to ItemLotSerial, the same table and type that
		/// SaveItemLotSerialsToDatabase uses.
		/// </summary>
		async Task SaveLotSerialToDatabase(string companyCode, bool deleteOld = false){
			await SaveDataToDatabase<ItemLotSerial> ("ItemLotSerial", deleteOld, companyCode);
		}

		/// <summary>
		/// Each wrapper like this one binds a dataset to its entity type and table name for
		/// SaveDataToDatabase and passes deleteOld through unchanged.
		/// </summary>
		async Task SaveItemWarehousesToDatabase(string companyCode, bool deleteOld = false){
			await SaveDataToDatabase<ItemWarehouse> ("ItemWarehouse", deleteOld, companyCode);
		}

		async Task SaveItemLotSerialsToDatabase(string companyCode, bool deleteOld = false){
			await SaveDataToDatabase<ItemLotSerial> ("ItemLotSerial", deleteOld, companyCode);
		}

		/// <summary>
		/// FreezeItem resolves to the desktop data access type aliased at the top of the file.
		/// </summary>
		async Task SaveItemFreezeToDatabase(string companyCode, bool deleteOld = false){
			await SaveDataToDatabase<FreezeItem> ("FreezeItem", deleteOld, companyCode);
		}

		/// <summary>
		/// AliasItem likewise resolves to the desktop data access type.
		/// </summary>
		async Task SaveAliasItemsToDatabase(string companyCode, bool deleteOld = false){
			await SaveDataToDatabase<AliasItem> ("AliasItem", deleteOld, companyCode);
		}

		async Task SavePalletsToDatabase(string companyCode, bool deleteOld = false){
			await SaveDataToDatabase<Pallet> ("Pallet", deleteOld, companyCode);
		}

		/// <summary>
		/// The table name is plural, UnitsOfMeasure, although the entry key is singular.
		/// </summary>
		async Task SaveUnitsOfMeasureToDatabase(string companyCode, bool deleteOld = false){
			await SaveDataToDatabase<UnitsOfMeasure> ("UnitsOfMeasure", deleteOld, companyCode);
		}

		/// <summary>
		/// MultiBin is the table behind the multibin dataset.
		/// </summary>
		async Task SaveBinsToDatabase(string companyCode, bool deleteOld = false){
			await SaveDataToDatabase<MultiBin> ("MultiBin", deleteOld, companyCode);
		}

		/// <summary>
		/// Sales order headers must already be in place when order items and tier rows are pruned
		/// against them.
		/// </summary>
		async Task SaveOrdersToDatabase(string companyCode, bool deleteOld = false){
			await SaveDataToDatabase<SalesOrder> ("SalesOrder", deleteOld, companyCode);
		}

		/// <summary>
		/// Saves order items through the common path, then prunes them in two steps.
		/// </summary>
		async Task SaveOrderItemsToDatabase(string companyCode, bool deleteOld = false){
			await SaveDataToDatabase<SalesOrderItem> ("SalesOrderItem", deleteOld, companyCode);
			// Removes soft-deleted items for the company once more after the common path.
			await _dataService.ExecuteQuery (String.Format("delete from {0} where IsDeleteRow = 1 and CompanyCode = ?", "SalesOrderItem"), companyCode);
			// Deletes this company's items whose SalesOrderNo is not an ID in SalesOrder for the
			// same company. If the sales order rows are not loaded yet, the matching items are
			// removed here.
			await _dataService.ExecuteQuery ("delete from SalesOrderItem where CompanyCode = ? and SalesOrderNo not in (select distinct ID from SalesOrder where CompanyCode = ?)", companyCode, companyCode);
		}

		/// <summary>
		/// Order tier rows follow the same save-then-prune steps as sales order items.
		/// </summary>
		async Task SaveOrderTierDistToDatabase(string companyCode, bool deleteOld = false){
			var tablename = "OrderTierDist";
			await SaveDataToDatabase<OrderTierDist> (tablename, deleteOld, companyCode);
			await _dataService.ExecuteQuery (String.Format("delete from {0} where IsDeleteRow = 1 and CompanyCode = ?", tablename), companyCode);
			// Tier rows whose SalesOrderNo has no SalesOrder for this company are deleted.
			await _dataService.ExecuteQuery ("delete from OrderTierDist where CompanyCode = ? and SalesOrderNo not in (select distinct ID from SalesOrder where CompanyCode = ?)", companyCode, companyCode);
		}

		async Task SaveInvoiceTierDistToDatabase(string companyCode, bool deleteOld = false){
			var tablename = "InvoiceTierDist";
			await SaveDataToDatabase<InvoiceTierDist> (tablename, deleteOld, companyCode);
			// Soft-deleted invoice tier rows are removed; no parent check follows.
			await _dataService.ExecuteQuery (String.Format("delete from {0} where IsDeleteRow = 1 and CompanyCode = ?", tablename), companyCode);
		}

		async Task SavePurchaseOrdersToDatabase(string companyCode, bool deleteOld = false){
			await SaveDataToDatabase<PurchaseOrder> ("PurchaseOrder", deleteOld, companyCode);
		}

		/// <summary>
		/// Purchase order items are saved, then pruned against purchase order headers.
		/// </summary>
		async Task SavePurchaseOrderItemsToDatabase(string companyCode, bool deleteOld = false){
			var tablename = "PurchaseOrderItem";
			await SaveDataToDatabase<PurchaseOrderItem> (tablename, deleteOld, companyCode);
			await _dataService.ExecuteQuery (String.Format("delete from {0} where IsDeleteRow = 1 and CompanyCode = ?", tablename), companyCode);
			// Items whose PurchaseOrderNo is not a PurchaseOrder ID for the company are removed.
			await _dataService.ExecuteQuery ("delete from PurchaseOrderItem where CompanyCode = ? and PurchaseOrderNo not in (select distinct ID from PurchaseOrder where CompanyCode = ?)", companyCode, companyCode);
		}

		async Task SaveJobMasterToDatabase(string companyCode, bool deleteOld = false){
			await SaveDataToDatabase<JobMaster> ("JobMaster", deleteOld, companyCode);
		}

		/// <summary>
		/// Cost codes are stored in the CostCodes table.
		/// </summary>
		async Task SaveCostCodeToDatabase(string companyCode, bool deleteOld = false){
			await SaveDataToDatabase<CostCodes> ("CostCodes", deleteOld, companyCode);
		}

		async Task SaveProductLineToDatabase(string companyCode, bool deleteOld = false){
			await SaveDataToDatabase<ProductLine> ("ProductLine", deleteOld, companyCode);
		}

		async Task SaveGLAccountToDatabase(string companyCode, bool deleteOld = false){
			await SaveDataToDatabase<GLAccount> ("GLAccount", deleteOld, companyCode);
		}

		/// <summary>
		/// Common save path. It reads the shared _sync100Records, so the caller must have filled it
		/// for the current entry. T must be an ISyncEntity so that RowID and IsDeleteRow can be set
		/// from the wrapper record.
		/// </summary>
		async Task SaveDataToDatabase<T>(string tablename, bool deleteOld, string companyCode) where T: ISyncEntity
		{
			// A reload deletes the company's existing rows through DeleteAllRecords before any new
			// row is saved.
			if (deleteOld) {
				System.Console.WriteLine ("deleting {0} records...", tablename);
				await _dataService.DeleteAllRecords (tablename, companyCode);
			}
			// Progress messages carry the table name and a count. This first one shows how many
			// wrapped records are about to be deserialized.
			RaiseNewRecordCountMessage (new LoadDataRecordMessage (0, tablename, String.Format ("...extracting {0}: {1}", tablename, _sync100Records.Count)));
			var items = new List<T> ();
			// Each wrapper's Entity string is deserialized into T, then given the wrapper's ID and
			// delete flag.
			foreach (Sync100Record rec in _sync100Records) {
				try {
					var item = JsonConvert.DeserializeObject<T> (rec.Entity);
					item.RowID = rec.ID;
					item.IsDeleteRow = rec.IsDeleteRow;
					items.Add (item);
				} catch (Exception ex) {
					// A record that fails to deserialize is logged and dropped, so the saved count
					// can be lower than the downloaded count.
					Console.WriteLine ("Error: {0}", ex.Message);
				}
			}
			// skip counts items already saved, and total counts items still to save and drives the
			// progress text.
			int skip = 0;
			int total = items.Count;
			RaiseNewRecordCountMessage (new LoadDataRecordMessage (0, tablename, String.Format ("...saving {0}: {1}", tablename, total)));
			// The first chunk's size comes from the GetRemainder helper applied to the item count
			// and the chunk size; later chunks take up to 500 items each.
			var chunk_ls = items.Take (total.GetRemainder (_skipChunk)).ToList ();
			// The loop ends when Skip passes the end of the list. For example, if the first chunk
			// holds 200 of 1,200 items, the next chunks hold 500 and 500, skip reaches 1,200, and
			// the following Take returns an empty list.
			while (chunk_ls != null && chunk_ls.Count > 0) {
				// Each chunk is awaited before the next is built, so only one chunk is being saved
				// at a time.
				var tt = await _dataService.SaveAllItemsString (chunk_ls);
				Console.WriteLine ("saved {0} records", tt);
				// The progress text counts down the items that remain.
				total = total - chunk_ls.Count;
				RaiseNewRecordCountMessage (new LoadDataRecordMessage (0, tablename, String.Format ("...saving {0}: {1}", tablename, total)));
				skip = skip + chunk_ls.Count;
				chunk_ls = items.Skip (skip).Take (_skipChunk).ToList ();
			}

			// The log detail records how many items deserialized, not how many wrappers arrived,
			// along with the local time.
			var log = new Sync100Log () {
				Company = companyCode,
				RecordType = tablename,
				Detail = String.Format ("downloaded {0} records @ {1}", items.Count, DateTime.Now)
			};
			// Inserted at index 0 so the newest entry comes first in the background task's log.
			_sync.Log.Insert (0, log);
			//remove soft deletes
			await _dataService.ExecuteQuery (String.Format("delete from {0} where IsDeleteRow = 1 and CompanyCode = ?", tablename), companyCode);

			// Releases the typed rows; the calling case clears _sync100Records separately.
			items.Clear ();
		}

		/// <summary>
		/// Progress for this static data load goes on its own channel, LoadStaticDataRecordMessage,
		/// with a LoadDataRecordMessage sender, queued to the main thread.
		/// </summary>
		void RaiseNewRecordCountMessage(LoadDataRecordMessage message)
		{
			Device.BeginInvokeOnMainThread (() => {
				MessagingCenter.Send(message, "LoadStaticDataRecordMessage");
			});
		}


	}

}
