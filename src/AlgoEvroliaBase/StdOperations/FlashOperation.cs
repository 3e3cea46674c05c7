/*
 * Builds a memory region of NumUserPages slices, one page each, and gives it three operations that
 * share the settings: program, read and verify. Program and verify take data in pairs of calls:
 * BeginWrite starts a transfer in the API over the slice's pages, and EndWrite collects its
 * outcome. Read fills the slice's Data directly. Every API response passes through Check, which
 * turns a failure into a ViperException naming the region, the operation and the slice.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using AlgoApi;
using AlgoFoundation;
using DataIO.Viper.DriverBase.Driver;
using DataIO.Viper.DriverInterface.Driver;
using ViperExceptions;

namespace AlgoEvroliaBase.StdOperations {
    /// <summary>
    /// the plain memory region of the parts with two address bytes, made of the program, read and
    /// verify operations; their commands go out as they are given
    /// </summary>
    public class FlashOperation : MemoryRegionV4 {

        /// <summary>
        /// The slice size and blank value are read from parameters, so its PageSize and BlankState
        /// must be set before the region is built; the page count comes from numUserPages instead.
        /// </summary>
        public FlashOperation(string name, long numUserPages, IDictionary<string, string> regionFeature,
                              IAlgoApi api, StdSpiAlgorithmSettings parameters,
                              SQspiCommandParameters readCommand,
                              SQspiCommandParameters writeCommand)
            : base(name, numUserPages, parameters.PageSize, 0, parameters.BlankState, 0x100, false, 0, regionFeature) {
            // Read and verify share the read command, and each operation keeps the region's name
            // for its error messages.
            this.Operations.Add(new StdFlashWriteOperation(api, parameters, writeCommand, name));
            this.Operations.Add(new StdFlashReadOperation(api, parameters, readCommand, name));
            this.Operations.Add(new StdFlashVerifyOperation(api, parameters, readCommand, name));
            }
        }

    /// <summary>
    /// the common part of the region's operations: a slice is one page
    /// </summary>
    [Serializable]
    public abstract class StdFlashOperation : IOperation {
        protected readonly IAlgoApi Api;
        protected readonly StdSpiAlgorithmSettings Parms;
        protected readonly SQspiCommandParameters Command;
        protected readonly string RegionName;

        protected StdFlashOperation(string name, IAlgoApi api, StdSpiAlgorithmSettings parameters, SQspiCommandParameters command, string regionName) {
            this.Name = name;
            this.Api = api;
            this.Parms = parameters;
            this.Command = command;
            this.RegionName = regionName;
            }

        public string Name { get; }

        public bool Enabled { get; set; } = true;

        /// <summary>
        /// Read at each call rather than fixed at construction, so it follows later changes to the
        /// settings' PageSize.
        /// </summary>
        public long SliceSize {
            get { return (this.Parms.PageSize); }
            }

        /// <summary>
        /// No state is kept between slices, so a range needs no setup or teardown.
        /// </summary>
        public void BeginRange(IMemoryRegion region, long startSliceIndex) {
            }

        public void EndRange() {
            }

        /// <summary>
        /// Adds no errors, so BaseAlgo.ValidateOperations finds these operations valid.
        /// </summary>
        public bool Validate(Collection<DriverValidationError> errors) {
            return (true);
            }

        /// <summary>
        /// For example, a failed program of the slice at offset 3 in a region named Flash gives the
        /// message "Flash Program: 3 - " followed by the response text.
        /// </summary>
        protected void Check(spiApiResponse response, ErrorCodes errorCode, IMultiSlice slice) {
            if (response.Fail)
                throw new ViperException(errorCode, $"{this.RegionName} {this.Name}: {slice.SliceOffset} - {response.ResponseString}");
            }
        }

    [Serializable]
    public class StdFlashWriteOperation : StdFlashOperation, IConsumeData {
        public StdFlashWriteOperation(IAlgoApi api, StdSpiAlgorithmSettings parameters, SQspiCommandParameters writeCommand, string regionName)
            : base("Program", api, parameters, writeCommand, regionName) {
            }

        public void BeginWrite(IMultiSlice slice) {
            // slice.Data is not passed here; only the slice count (as the page count), the page
            // size and SliceOffset reach the API.
            this.Check(this.Api.BeginWriteData(this.Command, slice.NumberOfSlices, this.Parms.PageSize, slice.SliceOffset), ErrorCodes.AlgoCommunicationError, slice);
            }

        public void EndWrite(IMultiSlice slice) {
            // EndVerifyData gives the outcome of the transfer that BeginWrite started, so the two
            // calls go in pairs on the same slice.
            this.Check(this.Api.EndVerifyData(9000), ErrorCodes.AlgoCommunicationError, slice);
            }
        }

    [Serializable]
    public class StdFlashVerifyOperation : StdFlashOperation, IConsumeData {
        public StdFlashVerifyOperation(IAlgoApi api, StdSpiAlgorithmSettings parameters, SQspiCommandParameters readCommand, string regionName)
            : base("Verify", api, parameters, readCommand, regionName) {
            }

        public void BeginWrite(IMultiSlice slice) {
            // A mismatch is reported as MeasurementError, where program and read report
            // AlgoCommunicationError.
            this.Check(this.Api.BeginVerifyData(this.Command, slice.NumberOfSlices, this.Parms.PageSize, this.SliceSize, slice.SliceOffset), ErrorCodes.MeasurementError, slice);
            }

        public void EndWrite(IMultiSlice slice) {
            this.Check(this.Api.EndVerifyData(9000), ErrorCodes.MeasurementError, slice);
            }
        }

    [Serializable]
    public class StdFlashReadOperation : StdFlashOperation, IProduceData {
        public StdFlashReadOperation(IAlgoApi api, StdSpiAlgorithmSettings parameters, SQspiCommandParameters readCommand, string regionName)
            : base("Read", api, parameters, readCommand, regionName) {
            }

        public void Read(IMultiSlice dataSlice) {
            // The part's bytes land in dataSlice.Data, which must hold NumberOfSlices times
            // SliceSize bytes; for example, 4 slices of 256 need 1024.
            this.Check(this.Api.ReadData(this.Command, (uint)dataSlice.SliceOffset, (uint)dataSlice.NumberOfSlices, (uint)this.SliceSize, dataSlice.Data, (uint)this.Parms.BusyTimeoutMs), ErrorCodes.AlgoCommunicationError, dataSlice);
            }
        }
    }
