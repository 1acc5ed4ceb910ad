/*
 * Copies a managed search request into native memory laid out at fixed byte offsets, and reads
 * native results back into existing managed objects. CliData2Cpp is the entry point: it writes the
 * scalar fields of SEARCH_IO into the native block, allocates a sub-block for each non-null
 * member, and calls a Cli2* converter to fill it, storing each address as a 32-bit int at a fixed
 * offset. The *2Cli methods go the other way, filling only arrays the caller already holds and
 * clamping counts to the native array sizes. The Free* methods release the buffers the Cli2*
 * converters allocate, and they need the blocks to start zero-filled so unused pointer slots read
 * as zero. The remaining static helpers handle encoded m/z values, packed record locations and
 * zero-terminated strings.
 */
using System;
using System.Runtime.InteropServices;

namespace NISTMSCL
{
    public partial class SEARCH_IO
    {
        public const int MAX_LIBS = 16;
        public const string PATH_SEPARATOR = "\r";
        public const string NIST_DLL_VER = "2.2";
        public const int MAIN_LIB = 1;
        public const int USER_LIB = 2;
        public const int REP_LIB = 4;
        public const int NOT_A_LIBRARY = -1;
        /// <summary>
        /// IS_F32_PEAK_MZ, IS_F32_MZ, IS_PRECURSOR and PRECUR_MZ_TO_DBL compare raw values against
        /// these two thresholds, and each of them excludes the all-ones value 0xFFFFFFFF.
        /// </summary>
        public const uint F32_VALUE_ONE = 0x4000_0000;            /* 1.0 */
        public const uint F32_VALUE_075 = 0x3C00_0000;            /* 0.75 */
        public const uint PREC_MZ_ONE = 100;                      /* minimum that indicates precursor peak */
        public const uint FAKE_PREC_MZ = 75;                      /* .75 */
        public const string MARK_LIBS_MSMS_SCREEN = "1";
        public const string MARK_LIBS_HIRES_NOPRESRCH = "2";
        public const string MARK_LIBS_NISTNO = "3";
        public const string MARK_LIBS_AP_EXACT_MASS = "4";
        public const string MARK_LIBS_CAS2 = "5";
        public const string MARK_LIBS_EXACT_MASS = "6";
        public const string MARK_LIBS_HIRES_SCREEN = "7";
        public const string MARK_LIBS_RI = "8";

        /// <summary>
        /// CliData2Cpp writes num_libs as the first int of the native request block.
        /// </summary>
        public uint num_libs;
        /// <summary>
        /// CliData2Cpp copies lib_paths as a single string into one new native buffer; the string
        /// is not split here.
        /// </summary>
        public string lib_paths;
        /// <summary>
        /// lib_types and active_libs are each copied into a new native array by ArrChar2NewChar, in
        /// the slots at bytes 8 and 16.
        /// </summary>
        public sbyte[] lib_types;
        public string work_dir_path;                              /* directory to store temporary files */
        public sbyte[] active_libs;                               /* boolean used to mark active databases */
        public int molfile_handle;                                /* handle of molfile to search. 0==unused */
        /// <summary>
        /// input_spec_loc and output_spec_loc pass through unchanged, at bytes 24 and 44 of the
        /// native block.
        /// </summary>
        public int input_spec_loc;
        public string string_in;                                  /* partial name, substructure name, or name key */
        /// <summary>
        /// Each reference member from here on that is non-null gets its own native block in
        /// CliData2Cpp. A null member leaves its pointer slot untouched.
        /// </summary>
        public MASS_SPECTRUM userms;
        public SRCH_CONTROLS cntls;
        public CONSTRAINTS constraints;
        public int output_spec_loc;
        public MASS_SPECTRUM libms;                               /* not used on input, some data OUTput */
        public STDATA stdata;                                     /* standard data not part of a mass spec, but often searched in */
        public HIT_LIST hit_list;
        public INC_NAME_INFO name_info;
        public PEAK_INFO peak_info;
        public AUX_DATA aux_data;
        public USER_STRUCT_INFO user_struct_info;
        public SearchCallBack callback;
        public int error_code;                                    /* error code for search direct calls */
        public INTERP_MS_CLI interp_ms;

        private NISTMS_callback nistms_callback;

        private char[] CallbackMsg;

        /// <summary>
        /// Writes the managed constraints into a native constraints block at fixed byte offsets.
        /// Each list count is clamped to 10 and to the length of every array that feeds it, so no
        /// copy runs past either side. The caller passes a zero-filled block (CliData2Cpp uses
        /// calloc), so any string or list left unwritten stays zero.
        /// </summary>
        internal unsafe static int Cli2Constr(tagNISTMS_CONSTRAINTS* pconstr, CONSTRAINTS sconstr)              /* passing object*/
        {
            // result collects the OR'd helper return values, so a nonzero result means at least
            // one of those helpers returned nonzero.
            int result = 0;
            int IsDone;

            *(int*)pconstr = (int)sconstr.mw_min;                                                                /* unsigned long mw_min;       These two are designated as unsigned long on C++ side */
            *((int*)pconstr + 1) = (int)sconstr.mw_max;                                                          /* unsigned long mw_max; */
            // A null name_frag leaves the 40 bytes from offset 8 at zero.
            if (sconstr.name_frag != null)
            {
                result |= NISTMSCL.NativeHelpers.String2Char((sbyte*)pconstr + 8, (int)40, sconstr.name_frag, 0, 1);             /* char name_frag[ 40 ]; */
            }
            *((int*)pconstr + 12) = sconstr.mode_el_list;                                                        /* int mode_el_list;           The: el_list[ 10 ];   is in here also */
            *((int*)pconstr + 13) = (sconstr.num_el_list < 10) ? sconstr.num_el_list : 10;                       /* int num_el_list;           with num_el_list */
            // el_list goes to byte 56 with count<<1 bytes. The clamped count of 10 fills at most
            // 20 bytes, ending at byte 76, where num_atom_comp is stored.
            if (sconstr.el_list != null && (*((int*)pconstr + 13) > 0))                                               /* short el_list[ 10 ]; */
            {
                result |= (NISTMSCL.NativeHelpers.String2Char((sbyte*)pconstr + 56, (*((int*)pconstr + 13)) << 1, sconstr.el_list, 0, 1));
            }
            // The atom-composition count is lowered step by step to the smallest of 10, half of
            // comp_list's length, sign's length and num_each_el's length, with each step stored at
            // int index 19 (byte 76). Example: num_atom_comp 12, comp_list length 8, sign length
            // 10 and num_each_el length 6 give 10, then 4, then 4, then 4. If any of the three
            // arrays is null, the count is 0.
            if (sconstr.num_atom_comp > 0 && sconstr.comp_list != null && sconstr.sign != null && sconstr.num_each_el != null)
            {
                *((int*)pconstr + 19) = (sconstr.num_atom_comp < 10) ? sconstr.num_atom_comp : 10;               /* int num_atom_comp; */
                IsDone = (sconstr.comp_list.Length / 2 < *((int*)pconstr + 19)) ? sconstr.comp_list.Length / 2 : *((int*)pconstr + 19);                              /* short comp_list[ 10 ][ 2 ]; */
                *((int*)pconstr + 19) = IsDone;
                IsDone = (sconstr.sign.GetLength(0) < *((int*)pconstr + 19)) ? sconstr.sign.GetLength(0) : *((int*)pconstr + 19);
                *((int*)pconstr + 19) = IsDone;
                IsDone = (sconstr.num_each_el.GetLength(0) < *((int*)pconstr + 19)) ? sconstr.num_each_el.GetLength(0) : *((int*)pconstr + 19);
                *((int*)pconstr + 19) = IsDone;
            }
            else
            {
                *((int*)pconstr + 19) = 0;
            }
            // comp_list is written as count<<1 bytes from byte 80 and sign as count entries from
            // byte 100, both using the narrowed count.
            if (*((int*)pconstr + 19) > 0)
            {
                result |= NISTMSCL.NativeHelpers.String2Char((sbyte*)pconstr + 80, (*((int*)pconstr + 19)) << 1, sconstr.comp_list, 0, 1);
                result |= ArrWChar2Char((sbyte*)pconstr + 100, *((int*)pconstr + 19), sconstr.sign, 0, 1);
                result |= ArrInt2Int((int*)((sbyte*)pconstr + 110), 10, sconstr.num_each_el);
            }
            *(int*)((sbyte*)pconstr + 150) = sconstr.mode_peaks;
            *(int*)((sbyte*)pconstr + 154) = (sconstr.num_other_peaks < 10) ? sconstr.num_other_peaks : 10;                // int num_other_peaks;       
            // This is the same narrowing as for atom composition: start from min(num_other_peaks,
            // 10), then lower it to each peak array's length, and force 0 if any array is null.
            // Example: num_other_peaks 6 with an abmin of length 4 gives 4, provided the other
            // three arrays hold at least 4.
            if (*(int*)((sbyte*)pconstr + 154) > 0 && sconstr.abmin != null && sconstr.abmax != null && sconstr.mass != null && sconstr.peak_type != null)
            {
                *(int*)((sbyte*)pconstr + 154) = (sconstr.num_other_peaks < 10) ? sconstr.num_other_peaks : 10;
                IsDone = (sconstr.abmin.GetLength(0) < *(int*)((sbyte*)pconstr + 154)) ? sconstr.abmin.GetLength(0) : *(int*)((sbyte*)pconstr + 154);
                *(int*)((sbyte*)pconstr + 154) = IsDone;
                IsDone = (sconstr.abmax.GetLength(0) < *(int*)((sbyte*)pconstr + 154)) ? sconstr.abmax.GetLength(0) : *(int*)((sbyte*)pconstr + 154);
                *(int*)((sbyte*)pconstr + 154) = IsDone;
                IsDone = (sconstr.mass.GetLength(0) < *(int*)((sbyte*)pconstr + 154)) ? sconstr.mass.GetLength(0) : *(int*)((sbyte*)pconstr + 154);
                *(int*)((sbyte*)pconstr + 154) = IsDone;
                IsDone = (sconstr.peak_type.GetLength(0) < *(int*)((sbyte*)pconstr + 154)) ? sconstr.peak_type.GetLength(0) : *(int*)((sbyte*)pconstr + 154);
                *(int*)((sbyte*)pconstr + 154) = IsDone;
            }
            else
            {
                *(int*)((sbyte*)pconstr + 154) = 0;
            }
            // The four peak copies below use the narrowed count at byte 154, so none is given a
            // count above 10 or above an array's length.
            if (*(int*)((sbyte*)pconstr + 154) > 0)
            {
                // abmin, abmax and mass take 40-byte slots from bytes 158, 198 and 238, room for
                // ten four-byte values each. peak_type then starts at byte 278.
                result |= NISTMSCL.NativeHelpers.ArrULong2ULongBuf((uint*)((sbyte*)pconstr + 158), *(int*)((sbyte*)pconstr + 154), sconstr.abmin);          /* unsigned long abmin( CONSTR ); */
                result |= NISTMSCL.NativeHelpers.ArrULong2ULongBuf((uint*)((sbyte*)pconstr + 198), *(int*)((sbyte*)pconstr + 154), sconstr.abmax);          /* unsigned long abmax( CONSTR ); */
                result |= NISTMSCL.NativeHelpers.ArrULong2ULongBuf((uint*)((sbyte*)pconstr + 238), *(int*)((sbyte*)pconstr + 154), sconstr.mass);            /* unsigned long mass( CONSTR ); */
                result |= ArrWChar2Char((sbyte*)pconstr + 278, *(int*)((sbyte*)pconstr + 154), sconstr.peak_type, 0, 1);    /* char peak_type( CONSTR ); */
            }
            *((int*)pconstr + 72) = sconstr.max_misses;                                                                       /* int max_misses;  */
            *((int*)pconstr + 73) = sconstr.other_dbs;                                                           /* int other_dbs; */
            // comment_tags fills up to 1024 bytes from byte 296 and pep_name_frag up to 128 bytes
            // from byte 1320. The peptide ints then follow at int index 362, which is byte 1448.
            if (sconstr.comment_tags != null)
            {
                NISTMSCL.NativeHelpers.String2Char((sbyte*)pconstr + 296, 1024, sconstr.comment_tags, 0, 1);    /* char comment_tags[ CONSTR_MAX_COMMENT_TAGS ][ CONSTR_SIZE_COMMENT_TAG ]; */
            }
            if (sconstr.pep_name_frag != null)
            {
                NISTMSCL.NativeHelpers.String2Char((sbyte*)pconstr + 1320, 128, sconstr.pep_name_frag, 0, 1);                      /* char pep_name_frag[ 128 ]; */
            }
            *((int*)pconstr + 362) = sconstr.pep_min_charge;                                                     /* int pep_min_charge; */
            *((int*)pconstr + 363) = sconstr.pep_max_charge;                                                     /* int pep_max_charge; */
            *((int*)pconstr + 364) = sconstr.pep_min_protons;                                                    /* int pep_min_protons; */
            *((int*)pconstr + 365) = sconstr.pep_max_protons;                                                    /* int pep_max_protons; */
            *((int*)pconstr + 366) = sconstr.pep_min_residues;                                                   /* int pep_min_residues; */
            *((int*)pconstr + 367) = sconstr.pep_max_residues;                                                   /* int pep_max_residues; */

            return result;
        }

        /// <summary>
        /// Reads a native constraints block back into an existing CONSTRAINTS object, using the
        /// same offsets as Cli2Constr. Counts are clamped to 10 as they are read. Array members are
        /// filled in place only when they are already non-null, while strings are set through the
        /// helpers' ref parameters.
        /// </summary>
        internal unsafe static int Constr2Cli(tagNISTMS_CONSTRAINTS* pconstr, CONSTRAINTS sconstr)           /* passingobject */
        {
            int result = 0;

            // mw_min and mw_max are held as ints natively and cast back to uint, which keeps the
            // bit pattern.
            sconstr.mw_min = (uint)*((int*)pconstr);
            sconstr.mw_max = (uint)*((int*)pconstr + 1);
            // A zero first byte means no name fragment, and the field becomes null rather than an
            // empty string.
            if (*((sbyte*)pconstr + 8) != 0)
                result |= NISTMSCL.NativeHelpers.Char2String((sbyte*)pconstr + 8, 40, ref sconstr.name_frag, 0, 1);
            else
                sconstr.name_frag = null;
            sconstr.mode_el_list = *((int*)pconstr + 12);
            int IsDone = *((int*)pconstr + 13);
            // Example: a native count of 14 is read as 10, so at most 20 bytes of el_list are
            // converted.
            sconstr.num_el_list = (IsDone < 10) ? IsDone : 10;
            if (sconstr.num_el_list > 0)
            {
                result |= NISTMSCL.NativeHelpers.CharBuf2String((sbyte*)pconstr + 56, sconstr.num_el_list << 1, ref sconstr.el_list, 0, 1);
            }
            else
                sconstr.el_list = null;
            IsDone = *((int*)pconstr + 19);
            sconstr.num_atom_comp = (IsDone < 10) ? IsDone : 10;
            if (sconstr.num_atom_comp > 0)
            {
                result |= NISTMSCL.NativeHelpers.CharBuf2String((sbyte*)pconstr + 80, sconstr.num_atom_comp << 1, ref sconstr.comp_list, 0, 1);
                // sign and num_each_el are copied only into arrays the caller already holds; a
                // null array stays null.
                char[] tempHolder = sconstr.sign;
                if (tempHolder != null)
                    result |= Char2ArrWChar((sbyte*)pconstr + 100, sconstr.num_atom_comp, tempHolder, 0, 1);
                int[] tempHolder2 = sconstr.num_each_el;
                if (tempHolder2 != null)
                    result |= Int2ArrInt((int*)((sbyte*)pconstr + 110), sconstr.num_atom_comp, tempHolder2);
            }
            else
            {
                // With no atom composition, all three composition arrays are set to null.
                sconstr.comp_list = null;
                sconstr.sign = null;
                sconstr.num_each_el = null;
            }
            // mode_peaks and the peak count sit at bytes 150 and 154, right after the ten
            // num_each_el ints that start at byte 110.
            sconstr.mode_peaks = *(int*)((sbyte*)pconstr + 150);
            IsDone = *(int*)((sbyte*)pconstr + 154);
            sconstr.num_other_peaks = (IsDone < 10) ? IsDone : 10;
            // Each peak array is filled only if the managed object already holds it, and only the
            // clamped number of entries is written.
            if (sconstr.num_other_peaks > 0)
            {
                uint[] tempHolder3 = sconstr.abmin;
                if (tempHolder3 != null)
                {
                    result |= NISTMSCL.NativeHelpers.ULongBuf2ArrULong((uint*)((sbyte*)pconstr + 158), sconstr.num_other_peaks, tempHolder3);
                }
                uint[] tempHolder4 = sconstr.abmax;
                if (tempHolder4 != null)
                {
                    result |= NISTMSCL.NativeHelpers.ULongBuf2ArrULong((uint*)((sbyte*)pconstr + 198), sconstr.num_other_peaks, tempHolder4);
                }
                uint[] tempHolder5 = sconstr.mass;
                if (tempHolder5 != null)
                {
                    result |= NISTMSCL.NativeHelpers.ULongBuf2ArrULong((uint*)((sbyte*)pconstr + 238), sconstr.num_other_peaks, tempHolder5);
                }
                char[] tempHolder6 = sconstr.peak_type;
                if (tempHolder6 != null)
                {
                    result |= Char2ArrWChar((sbyte*)pconstr + 278, sconstr.num_other_peaks, tempHolder6, 0, 1);
                }
            }
            else
            {
                // With no other peaks, the peak arrays are kept but zeroed in place. The
                // atom-composition arrays above are set to null instead.
                uint[] tempHolder7 = sconstr.abmin;
                if (tempHolder7 != null)
                    Array.Clear(sconstr.abmin, sconstr.abmin.GetLowerBound(0), tempHolder7.GetLength(0));
                uint[] tempHolder8 = sconstr.abmax;
                if (tempHolder8 != null)
                    Array.Clear(sconstr.abmax, sconstr.abmax.GetLowerBound(0), tempHolder8.GetLength(0));
                uint[] tempHolder9 = sconstr.mass;
                if (tempHolder9 != null)
                    Array.Clear(sconstr.mass, sconstr.mass.GetLowerBound(0), tempHolder9.GetLength(0));
                char[] tempHolder10 = sconstr.peak_type;
                if (tempHolder10 != null)
                    Array.Clear(sconstr.peak_type, sconstr.peak_type.GetLowerBound(0), tempHolder10.GetLength(0));
                //be a good idea to clear it out....
            }
            sconstr.max_misses = *((int*)pconstr + 72);
            sconstr.other_dbs = *((int*)pconstr + 73);
            // comment_tags and pep_name_frag are refreshed only when the managed field is already
            // non-null. A zero first native byte then turns the field into null.
            if (sconstr.comment_tags != null)
            {
                if (0 != *((sbyte*)pconstr + 296))
                    NISTMSCL.NativeHelpers.Char2String((sbyte*)pconstr + 296, 1024, ref sconstr.comment_tags, 0, 1);
                else
                    sconstr.comment_tags = null;
            }
            if (sconstr.pep_name_frag != null)
            {
                if (0 != *((sbyte*)pconstr + 1320))
                    NISTMSCL.NativeHelpers.Char2String((sbyte*)pconstr + 1320, 128, ref sconstr.pep_name_frag, 0, 1);
                else
                    sconstr.pep_name_frag = null;
            }
            sconstr.pep_min_charge = *((int*)pconstr + 362);
            sconstr.pep_max_charge = *((int*)pconstr + 363);
            sconstr.pep_min_protons = *((int*)pconstr + 364);
            sconstr.pep_max_protons = *((int*)pconstr + 365);
            sconstr.pep_min_residues = *((int*)pconstr + 366);
            sconstr.pep_max_residues = *((int*)pconstr + 367);

            return result;
        }

        /// <summary>
        /// Fills a zero-filled native hit-list block. Each non-null managed array becomes a newly
        /// allocated native copy whose address goes into a pointer slot, and FreeHitlist later
        /// frees those same slots. Null arrays leave their slots at zero.
        /// </summary>
        internal unsafe static int Cli2Hitlist(tagNISTMS_HIT_LIST* pHitlist, HIT_LIST sHitlist)
        {
            int result = 0;
            sbyte* phl = (sbyte*)pHitlist;

            if (sHitlist.spec_locs != null)
            {
                result |= NISTMSCL.NativeHelpers.ArrRecloc2NewRecloc((int**)(phl + 4), sHitlist.spec_locs);
                // The slot at byte 0 gets the smaller of max_spec_locs and the spec_locs length,
                // so the stored maximum never exceeds the array's length.
                int maxLocs = (int)sHitlist.max_spec_locs;
                *(int*)phl = (maxLocs < sHitlist.spec_locs.GetLength(0)) ? maxLocs : sHitlist.spec_locs.GetLength(0);
            }
            *(int*)(phl + 8) = (int)sHitlist.num_hits_found;
            *(int*)(phl + 12) = sHitlist.max_hits_desired;
            if (sHitlist.sim_num != null)
                result |= ArrInt2NewInt((int**)(phl + 16), sHitlist.sim_num);
            if (sHitlist.rev_sim_num != null)
                result |= ArrInt2NewInt((int**)(phl + 20), sHitlist.rev_sim_num);
            if (sHitlist.hit_prob != null)
                result |= ArrInt2NewInt((int**)(phl + 24), sHitlist.hit_prob);
            *(int*)(phl + 28) = sHitlist.in_library_prob;
            // When lib_names_len is positive, the native side gets a zeroed buffer of that many
            // bytes, with its length at byte 36. Otherwise both slots stay zero.
            if (sHitlist.lib_names_len > 0)
            {
                *(int*)(phl + 32) = (int)NISTMSCL.NativeHelpers.calloc(sHitlist.lib_names_len, 1);
                *(int*)(phl + 36) = (int)sHitlist.lib_names_len;
            }
            *(int*)(phl + 40) = sHitlist.max_one_lib_name_len;
            if (sHitlist.stru_pos != null)
                result |= NISTMSCL.NativeHelpers.ArrRecloc2NewRecloc((int**)(phl + 44), sHitlist.stru_pos);
            if (sHitlist.casnos != null)
                result |= NISTMSCL.NativeHelpers.ArrLong2NewLong((int**)(phl + 48), sHitlist.casnos);

            float[][] pepMf = sHitlist.pep_Mf;
            if (pepMf != null)
            {
                // At most five pep_Mf arrays are copied, one pointer slot each from byte 52 to
                // byte 68. A null entry leaves its slot at zero.
                int count = (pepMf.GetLength(0) < 5) ? pepMf.GetLength(0) : 5;     /* float *pep_Mf[ 5 ]; */
                for (int i = 0; i < count; i++)
                {
                    if (pepMf[i] != null)
                        result |= ArrFloat2NewFloat((float**)(phl + 52 + 4 * i), pepMf[i]);
                }
            }
            string[] pepHdrMf = sHitlist.pep_hdr_Mf;
            if (pepHdrMf != null)
            {
                // Up to five header strings are written, 12 bytes each from byte 72. The fifth
                // ends at byte 132, the size CliData2Cpp allocates for this block.
                int count = (pepHdrMf.GetLength(0) < 5) ? pepHdrMf.GetLength(0) : 5;   /* char pep_hdr_Mf[ 5 ][ 12 ]; */
                for (int i = 0; i < count; i++)
                {
                    if (pepHdrMf[i] != null)
                        result |= NISTMSCL.NativeHelpers.String2Char(phl + 72 + 12 * i, 12, pepHdrMf[i], 0, 1);
                }
            }

            return result;
        }

        /// <summary>
        /// Frees each nonzero pointer slot that Cli2Hitlist can fill, then the block itself, and
        /// sets the caller's pointer to null so a second call returns at once. Zero slots are
        /// skipped, which is why the block must start zero-filled.
        /// </summary>
        internal unsafe static void FreeHitlist(tagNISTMS_HIT_LIST** ppHitlist)
        {
            sbyte* phl = (sbyte*)*ppHitlist;
            if (phl == null)
                return;

            // Offsets 52 to 68 are the five pep_Mf pointers; the other offsets match the slots
            // written in Cli2Hitlist.
            int[] pointerOffsets = { 4, 16, 20, 24, 32, 44, 48, 52, 56, 60, 64, 68 };
            foreach (int offset in pointerOffsets)
            {
                int* field = (int*)(phl + offset);
                if (*field != 0)
                {
                    NISTMSCL.NativeHelpers.free((void*)*field);
                    *field = 0;
                }
            }
            // The block is freed last, after all of its pointer slots have been read.
            NISTMSCL.NativeHelpers.free(phl);
            *ppHitlist = null;
        }

        /// <summary>
        /// Copies structure-search settings into a native block and allocates its buffers: name
        /// filter at byte 4, names at byte 12, stru_pos at byte 20 and stru_seq_nums at byte 24.
        /// Returns 0 in every case.
        /// </summary>
        internal unsafe static int Cli2UserStructInfo(tagNISTMS_USER_STRUCT_INFO* pusf, USER_STRUCT_INFO susf)
        {
            sbyte* pinfo = (sbyte*)pusf;

            *(int*)pinfo = susf.max_structs_desired;
            if (susf.name_filter != null && susf.name_filter.Length > 0)
                NISTMSCL.NativeHelpers.String2NewChar((sbyte**)(pinfo + 4), 0, susf.name_filter, 0, 1);
            else
                *(int*)(pinfo + 4) = 0;
            *(int*)(pinfo + 8) = susf.num_structs_found;
            *(int*)(pinfo + 16) = susf.max_one_struct_name_len;
            // The names buffer size is max_one_struct_name_len times max_structs_desired, so 80
            // bytes per name and 5 names give 400 bytes. When struct_names is null, a zeroed
            // buffer of that size is allocated instead.
            int namesSize = susf.max_one_struct_name_len * *(int*)pinfo;
            if (susf.struct_names != null && namesSize >= 0)
                NISTMSCL.NativeHelpers.String2NewChar((sbyte**)(pinfo + 12), namesSize, susf.struct_names, 0, 1);
            else
                *(int*)(pinfo + 12) = (int)NISTMSCL.NativeHelpers.calloc((uint)namesSize, 1);
            // stru_pos and stru_seq_nums get four bytes per desired structure, so 5 structures
            // give 20-byte buffers. They are allocated only when the desired count is positive and
            // the managed array is non-empty.
            if (*(int*)pinfo > 0)
            {
                if (susf.stru_pos != null && susf.stru_pos.GetLength(0) > 0)
                {
                    void* struPos = NISTMSCL.NativeHelpers.malloc((uint)(*(int*)pinfo << 2));
                    *(int*)(pinfo + 20) = (int)struPos;
                    ArrRecloc2Recloc((int*)struPos, susf.max_structs_desired, susf.stru_pos);
                }
                if (susf.stru_seq_nums != null && susf.stru_seq_nums.GetLength(0) > 0)
                {
                    void* seqNums = NISTMSCL.NativeHelpers.malloc((uint)(*(int*)pinfo << 2));
                    *(int*)(pinfo + 24) = (int)seqNums;
                    ArrLong2Long((int*)seqNums, susf.max_structs_desired, susf.stru_seq_nums);
                }
            }

            return 0;
        }

        /// <summary>
        /// Releases the nonzero buffers at offsets 4, 12, 20 and 24, then the block, and nulls the
        /// caller's pointer so a repeated call returns at once.
        /// </summary>
        internal unsafe static void FreeUserStructInfo(tagNISTMS_USER_STRUCT_INFO** ppusi)
        {
            sbyte* pinfo = (sbyte*)*ppusi;
            if (pinfo == null)
                return;

            int[] pointerOffsets = { 4, 12, 20, 24 };
            foreach (int offset in pointerOffsets)
            {
                int* field = (int*)(pinfo + offset);
                if (*field != 0)
                {
                    NISTMSCL.NativeHelpers.free((void*)*field);
                    *field = 0;
                }
            }
            NISTMSCL.NativeHelpers.free(pinfo);
            *ppusi = null;
        }

        /// <summary>
        /// Copies incremental name-search settings into a native block. The names buffer is
        /// one_name_len times num_names_desired bytes and is allocated only when that product is
        /// positive, copied from names if present and zeroed otherwise; 64-byte names and 10 wanted
        /// names give 640 bytes. Returns 0 in every case.
        /// </summary>
        internal unsafe static int Cli2NameInfo(tagNISTMS_INC_NAME_INFO* pname_info, INC_NAME_INFO sname_info)
        {
            sbyte* pinfo = (sbyte*)pname_info;

            *(int*)pinfo = sname_info.alpha_only;
            *(int*)(pinfo + 4) = sname_info.num_names_desired;
            *(int*)(pinfo + 8) = sname_info.one_name_len;
            int namesSize = sname_info.one_name_len * sname_info.num_names_desired;
            if (namesSize > 0)
            {
                if (sname_info.names != null && sname_info.names.Length > 0)
                    NISTMSCL.NativeHelpers.String2NewChar((sbyte**)(pinfo + 12), namesSize, sname_info.names, 1, 1);
                else
                    *(int*)(pinfo + 12) = (int)NISTMSCL.NativeHelpers.calloc((uint)namesSize, 1);
            }
            *(int*)(pinfo + 16) = sname_info.num_names;
            // name_pos (byte 24) and id_nums (byte 20) each get four bytes per desired name, so 10
            // names give 40-byte buffers. They are allocated only when num_names_desired is
            // positive and the managed array is non-empty.
            if (sname_info.num_names_desired > 0 && sname_info.name_pos != null && sname_info.name_pos.GetLength(0) > 0)
            {
                void* namePos = NISTMSCL.NativeHelpers.malloc((uint)(sname_info.num_names_desired << 2));
                *(int*)(pinfo + 24) = (int)namePos;
                ArrInt2Int((int*)namePos, sname_info.num_names_desired, sname_info.name_pos);
            }
            if (sname_info.num_names_desired > 0 && sname_info.id_nums != null && sname_info.id_nums.GetLength(0) > 0)
            {
                void* idNums = NISTMSCL.NativeHelpers.malloc((uint)(sname_info.num_names_desired << 2));
                *(int*)(pinfo + 20) = (int)idNums;
                ArrULong2ULong((uint*)idNums, sname_info.num_names_desired, sname_info.id_nums);
            }
            *(int*)(pinfo + 28) = sname_info.last_name_pos;
            // name_key gets a 20-byte native buffer at byte 32 in both branches: copied from
            // name_key when it is set, and zero-filled otherwise.
            if (sname_info.name_key != null)
                NISTMSCL.NativeHelpers.String2NewChar((sbyte**)(pinfo + 32), 20, sname_info.name_key, 1, 1);
            else
                *(int*)(pinfo + 32) = (int)NISTMSCL.NativeHelpers.calloc(20, 1);

            return 0;
        }

        /// <summary>
        /// Frees the nonzero names, id_nums, name_pos and name_key buffers, then the block, and
        /// clears the caller's pointer. Slots left at zero are skipped.
        /// </summary>
        internal unsafe static void FreeIncnameinfo(tagNISTMS_INC_NAME_INFO** ppini)
        {
            sbyte* pinfo = (sbyte*)*ppini;
            if (pinfo == null)
                return;

            int[] pointerOffsets = { 12, 20, 24, 32 };
            foreach (int offset in pointerOffsets)
            {
                int* field = (int*)(pinfo + offset);
                if (*field != 0)
                {
                    NISTMSCL.NativeHelpers.free((void*)*field);
                    *field = 0;
                }
            }
            NISTMSCL.NativeHelpers.free(pinfo);
            *ppini = null;
        }

        /// <summary>
        /// Reads a native peak-info block into an existing PEAK_INFO. net_num_matches is 12 ints
        /// from byte 20, which is why num_matches_required sits at byte 68. That array is filled
        /// only if the caller has allocated it, and the method returns the helper's result, or 0
        /// when the helper is not called.
        /// </summary>
        internal unsafe static int PeakInfo2Cli(tagNISTMS_PEAK_INFO* ppeak_info, PEAK_INFO speak_info)
        {
            int result = 0;
            sbyte* pinfo = (sbyte*)ppeak_info;

            speak_info.mass = *(int*)pinfo;
            speak_info.abmin = *(int*)(pinfo + 4);
            speak_info.abmax = *(int*)(pinfo + 8);
            speak_info.type = (PEAK_TYPE)(*(int*)(pinfo + 12));
            speak_info.num_for_peak = *(int*)(pinfo + 16);
            speak_info.num_matches_required = *(int*)(pinfo + 68);
            if (speak_info.net_num_matches != null)
                result = NISTMSCL.NativeHelpers.IntBuf2ArrInt((int*)(pinfo + 20), 12, speak_info.net_num_matches);

            return result;
        }

        /// <summary>
        /// Reads a native ClBr block into an existing ClBrStruct_CLI: counts and probabilities from
        /// fixed offsets, up to eight 70-byte warnings from byte 12, a 40-byte error text from byte
        /// 572 and warning types from byte 612. Returns 0 in every case.
        /// </summary>
        internal unsafe static int ClBr2Cli(tagClBrStruct* pClBr, ClBrStruct_CLI sClBr)
        {
            sbyte* pclbr = (sbyte*)pClBr;

            sClBr.nCl = *(int*)pclbr;
            sClBr.nBr = *(int*)(pclbr + 4);
            sClBr.nWarnings = *(int*)(pclbr + 8);
            sClBr.prob = *(int*)(pclbr + 644);
            sClBr.prob_clbr = *(int*)(pclbr + 648);
            sClBr.any_cl = *(int*)(pclbr + 652);
            sClBr.any_br = *(int*)(pclbr + 656);
            if (sClBr.Warnings != null)
            {
                int i;
                // Copies min(8, nWarnings) warnings and sets the remaining slots to null;
                // nWarnings 3 fills slots 0 to 2 and nulls slots 3 to 7. A warning whose first
                // byte is zero keeps its previous managed value.
                for (i = 0; i < 8 && i < *(int*)(pclbr + 8); i++)            /* char Warnings[ 8 ][ 70 ]; */
                {
                    sbyte* warning = pclbr + 12 + 70 * i;
                    if (*warning != 0)
                        NISTMSCL.NativeHelpers.Char2String(warning, 70, ref sClBr.Warnings[i], 0, 1);
                }
                for (; i < 8; i++)
                    sClBr.Warnings[i] = null;
            }
            // An error text whose first byte is zero becomes null.
            if (*(pclbr + 572) != 0)
                NISTMSCL.NativeHelpers.Char2String(pclbr + 572, 40, ref sClBr.Error, 0, 1);
            else
                sClBr.Error = null;
            if (sClBr.WarningTypes != null)
                Int2ArrInt((int*)(pclbr + 612), *(int*)(pclbr + 8), sClBr.WarningTypes);

            return 0;
        }

        /// <summary>
        /// Reads a native INTERP_MS block into an existing INTERP_MS_CLI. The ClBr part occupies
        /// bytes 0 to 660 at the start of the block, so the same pointer is cast and handed to
        /// ClBr2Cli. The three five-int mw arrays follow at bytes 660, 680 and 700. Returns 0 in
        /// every case.
        /// </summary>
        internal unsafe static int InterpMs2Cli(tagINTERP_MS* pInMs, INTERP_MS_CLI sInMs)
        {
            sbyte* pinterp = (sbyte*)pInMs;

            if (sInMs.ClBr != null)
                ClBr2Cli((tagClBrStruct*)pInMs, sInMs.ClBr);
            if (sInMs.mw_est != null)
                Int2ArrInt((int*)(pinterp + 660), 5, sInMs.mw_est);
            if (sInMs.mw_est_prob != null)
                Int2ArrInt((int*)(pinterp + 680), 5, sInMs.mw_est_prob);
            if (sInMs.mw_si != null)
                Int2ArrInt((int*)(pinterp + 700), 5, sInMs.mw_si);
            sInMs.num_substrus = *(int*)(pinterp + 720);
            // num_substrus is stored as read, but the copy count is capped at 541, the room
            // between byte 724 and byte 2888; 600 substructures copy 541 values.
            int numSubstrus = (*(int*)(pinterp + 720) < 541) ? *(int*)(pinterp + 720) : 541;
            if (sInMs.substru_prob != null)
                Int2ArrInt((int*)(pinterp + 724), numSubstrus, sInMs.substru_prob);
            if (sInMs.OffsetInNameFile != null)
                NISTMSCL.NativeHelpers.IntBuf2ArrInt((int*)(pinterp + 2888), numSubstrus, sInMs.OffsetInNameFile);

            return 0;
        }

        /// <summary>
        /// Mirrors InterpMs2Cli in the outward direction, writing at the same offsets. The 541
        /// four-byte OffsetInNameFile entries from byte 2888 end at byte 5052, the size CliData2Cpp
        /// allocates.
        /// </summary>
        internal unsafe static int Cli2InterpMs(tagINTERP_MS* pInMs, INTERP_MS_CLI sInMs)
        {
            sbyte* pinterp = (sbyte*)pInMs;

            if (sInMs.ClBr != null)
                Cli2ClBr((tagClBrStruct*)pInMs, sInMs.ClBr);
            if (sInMs.mw_est != null)
                ArrInt2Int((int*)(pinterp + 660), 5, sInMs.mw_est);
            if (sInMs.mw_est_prob != null)
                ArrInt2Int((int*)(pinterp + 680), 5, sInMs.mw_est_prob);
            if (sInMs.mw_si != null)
                ArrInt2Int((int*)(pinterp + 700), 5, sInMs.mw_si);
            *(int*)(pinterp + 720) = sInMs.num_substrus;
            int numSubstrus = (sInMs.num_substrus < 541) ? sInMs.num_substrus : 541;
            if (sInMs.substru_prob != null)
                ArrInt2Int((int*)(pinterp + 724), numSubstrus, sInMs.substru_prob);
            if (sInMs.OffsetInNameFile != null)
                ArrLong2Long((int*)(pinterp + 2888), numSubstrus, sInMs.OffsetInNameFile);

            return 0;
        }

        /// <summary>
        /// Reads a native STDATA block into an existing STDATA, copying each 254-entry array only
        /// into a managed array that exists. Each int array spans 1016 bytes, which places xl at 0,
        /// yl at 1016, xc at 2294, yc at 3310, xs at 4330 and ys at 5346. The str table of 254
        /// six-byte entries from byte 6624 ends at 8148, the size CliData2Cpp allocates. Returns 0
        /// in every case.
        /// </summary>
        internal unsafe static int Stdata2Cli(tagNISTMS_STDATA* pst, STDATA sst)
        {
            sbyte* pdata = (sbyte*)pst;

            if (sst.xl != null)
                Int2ArrInt((int*)pdata, 254, sst.xl);
            if (sst.yl != null)
                Int2ArrInt((int*)(pdata + 1016), 254, sst.yl);
            sst.num_line_points = *(int*)(pdata + 2032);
            sst.num_points = *(int*)(pdata + 2036);
            if (sst.bond_type != null)
                Char2ArrChar(pdata + 2040, 254, sst.bond_type);
            if (sst.xc != null)
                Int2ArrInt((int*)(pdata + 2294), 254, sst.xc);
            if (sst.yc != null)
                Int2ArrInt((int*)(pdata + 3310), 254, sst.yc);
            if (sst.xs != null)
                Int2ArrInt((int*)(pdata + 4330), 254, sst.xs);
            if (sst.ys != null)
                Int2ArrInt((int*)(pdata + 5346), 254, sst.ys);
            // The scalars are read out of byte order: num_circs sits at 4326, between yc and xs,
            // and num_strs and radpix sit at 6362 and 6366, between ys and str_point.
            sst.radpix = *(int*)(pdata + 6366);
            sst.num_strs = *(int*)(pdata + 6362);
            sst.num_circs = *(int*)(pdata + 4326);
            if (sst.str_point != null)
                Char2ArrChar(pdata + 6370, 254, sst.str_point);
            if (sst.str != null)
                Char2Arr2dWChar(pdata + 6624, 254, 6, sst.str);

            return 0;
        }

        /// <summary>
        /// Builds the native request block for a search of type srch_type from this SEARCH_IO.
        /// Scalars go straight into their slots. Each non-null reference member gets a new block
        /// whose address is stored before the null check, so a failed allocation leaves 0 in the
        /// slot and skips the converter. The return value is the OR of the helper results added to
        /// result.
        /// </summary>
        internal unsafe static int CliData2Cpp(tagNISTMS_IO* pio, SEARCH_IO sio, MSSEARCH_TYPE srch_type)
        {
            int result = 0;
            sbyte* pdata = (sbyte*)pio;

            *(int*)pdata = (int)sio.num_libs;
            if (sio.lib_paths != null)
                NISTMSCL.NativeHelpers.String2NewChar((sbyte**)(pdata + 4), 0, sio.lib_paths, 0, 0);
            if (sio.lib_types != null)
                result |= ArrChar2NewChar((sbyte**)(pdata + 8), sio.lib_types);
            if (sio.work_dir_path != null)
                NISTMSCL.NativeHelpers.String2NewChar((sbyte**)(pdata + 12), 0, sio.work_dir_path, 0, 0);
            if (sio.active_libs != null)
                result |= ArrChar2NewChar((sbyte**)(pdata + 16), sio.active_libs);
            *(int*)(pdata + 20) = sio.molfile_handle;
            *(int*)(pdata + 24) = sio.input_spec_loc;
            if (sio.string_in != null)
            {
                // The string is copied with both name-key flags set only for
                // NISTMS_INC_GET_NAME_KEY; every other search type passes 0 for both.
                int isNameKey = (MSSEARCH_TYPE.NISTMS_INC_GET_NAME_KEY == srch_type) ? 1 : 0;
                NISTMSCL.NativeHelpers.String2NewChar((sbyte**)(pdata + 28), 0, sio.string_in, isNameKey, isNameKey);
            }
            if (sio.userms != null)
            {
                // The two spectrum blocks come from malloc and are not zero-filled, unlike the
                // other sub-blocks here, which come from calloc.
                void* pUserms = NISTMSCL.NativeHelpers.malloc(6428);
                *(int*)(pdata + 32) = (int)pUserms;
                if (pUserms != null)
                    result |= NISTMSCL.NativeHelpers.Cli2MassSpectrum((tagNISTMS_MASS_SPECTRUM*)pUserms, sio.userms);
            }
            if (sio.cntls != null)
            {
                void* pCntls = NISTMSCL.NativeHelpers.calloc(1, 64);
                *(int*)(pdata + 36) = (int)pCntls;
                if (pCntls != null)
                    result |= Cli2Cntls((tagNISTMS_SRCH_CONTROLS*)pCntls, sio.cntls);
            }
            if (sio.constraints != null)
            {
                // The constraints block is zero-filled, so any string or list Cli2Constr leaves
                // unwritten reads as zero.
                void* pConstr = NISTMSCL.NativeHelpers.calloc(1, 1488);
                *(int*)(pdata + 40) = (int)pConstr;
                if (pConstr != null)
                    result |= Cli2Constr((tagNISTMS_CONSTRAINTS*)pConstr, sio.constraints);
            }
            *(int*)(pdata + 44) = sio.output_spec_loc;
            if (sio.libms != null)
            {
                void* pLibms = NISTMSCL.NativeHelpers.malloc(6428);
                *(int*)(pdata + 48) = (int)pLibms;
                if (pLibms != null)
                    result |= NISTMSCL.NativeHelpers.Cli2MassSpectrum((tagNISTMS_MASS_SPECTRUM*)pLibms, sio.libms);
            }
            if (sio.stdata != null)
            {
                void* pStdata = NISTMSCL.NativeHelpers.calloc(1, 8148);
                *(int*)(pdata + 52) = (int)pStdata;
                if (pStdata != null)
                    result |= Cli2Stdata((tagNISTMS_STDATA*)pStdata, sio.stdata);
            }
            // The hit-list block is zero-filled before Cli2Hitlist runs, which lets FreeHitlist
            // tell set pointer slots from unset ones.
            if (sio.hit_list != null)
            {
                void* pHitlist = NISTMSCL.NativeHelpers.calloc(1, 132);
                *(int*)(pdata + 56) = (int)pHitlist;
                if (pHitlist != null)
                    result |= Cli2Hitlist((tagNISTMS_HIT_LIST*)pHitlist, sio.hit_list);
            }
            if (sio.name_info != null)
            {
                // Pointer slots Cli2NameInfo leaves unset stay 0 in this zeroed block, and
                // FreeIncnameinfo skips them.
                void* pNameInfo = NISTMSCL.NativeHelpers.calloc(1, 36);
                *(int*)(pdata + 60) = (int)pNameInfo;
                if (pNameInfo != null)
                    result |= Cli2NameInfo((tagNISTMS_INC_NAME_INFO*)pNameInfo, sio.name_info);
            }
            if (sio.peak_info != null)
            {
                void* pPeakInfo = NISTMSCL.NativeHelpers.calloc(1, 72);
                *(int*)(pdata + 64) = (int)pPeakInfo;
                if (pPeakInfo != null)
                    result |= Cli2PeakInfo((tagNISTMS_PEAK_INFO*)pPeakInfo, sio.peak_info);
            }
            if (sio.aux_data != null)
            {
                void* pAuxData = NISTMSCL.NativeHelpers.calloc(1, 634);
                *(int*)(pdata + 68) = (int)pAuxData;
                if (pAuxData != null)
                    result |= NISTMSCL.NativeHelpers.Cli2AuxData((tagNISTMS_AUX_DATA*)pAuxData, sio.aux_data);
            }
            if (sio.user_struct_info != null)
            {
                // Pointer slots Cli2UserStructInfo leaves unset stay 0 here, and
                // FreeUserStructInfo skips them.
                void* pUserStructInfo = NISTMSCL.NativeHelpers.calloc(1, 28);
                *(int*)(pdata + 72) = (int)pUserStructInfo;
                if (pUserStructInfo != null)
                    result |= Cli2UserStructInfo((tagNISTMS_USER_STRUCT_INFO*)pUserStructInfo, sio.user_struct_info);
            }
            *(int*)(pdata + 80) = sio.error_code;
            if (sio.interp_ms != null)
            {
                // The interpretation block is zero-filled, so regions Cli2InterpMs skips because a
                // managed array is null stay zero.
                void* pInterpMs = NISTMSCL.NativeHelpers.calloc(1, 5052);
                *(int*)(pdata + 84) = (int)pInterpMs;
                if (pInterpMs != null)
                    Cli2InterpMs((tagINTERP_MS*)pInterpMs, sio.interp_ms);
            }

            return result;
        }

        /// <summary>
        /// Resets each data member to 0 or null. The callback field and the private callback fields
        /// are left as they are.
        /// </summary>
        public void clear()
        {
            num_libs = 0;
            lib_paths = null;
            lib_types = null;
            work_dir_path = null;                      /* directory to store temporary files */
            active_libs = null;                        /* boolean used to mark active databases */
            molfile_handle = 0;                       /* handle of molfile to search. 0==unused */
            input_spec_loc = 0;
            string_in = null;                          /* partial name, substructure name, or name key */
            userms = null;
            cntls = null;
            constraints = null;
            output_spec_loc = 0;
            libms = null;                              /* not used on input, some data OUTput */
            stdata = null;                             /* standard data not part of a mass spec, but often searched in */
            hit_list = null;
            name_info = null;
            peak_info = null;
            aux_data = null;
            user_struct_info = null;
            error_code = 0;                            /* error code for search direct calls */
            interp_ms = null;
        }

        /// <summary>
        /// A thin wrapper over the native conversion; dbl_to_f32 and f32_dec_places below delegate
        /// the same way.
        /// </summary>
        static public double f32_to_dbl(uint f32)
        {
            return NISTMSCL.NativeHelpers.NISTMS_F32_TO_DBL(f32);
        }

        static public uint dbl_to_f32(double d)
        {
            return NISTMSCL.NativeHelpers.NISTMS_DBL_TO_F32(d);
        }

        static public int f32_dec_places(uint f32)
        {
            return NISTMSCL.NativeHelpers.NISTMS_F32_DEC_PLACES(f32);
        }

        // #define CLEAR_RECLOC(x){ (x) = 0; }
        static public void clear_RECLOC(ref int x)
        {
            x = 0;
        }

        // #define IS_F32_PEAK_MZ( x ) ( ((x)>=F32_VALUE_ONE) && ((x) != (unsigned long)0xFFFFFFFF) )
        [return: MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)]
        static public bool IS_F32_PEAK_MZ(uint x)
        {
            // True for values at or above F32_VALUE_ONE, except the all-ones value 0xFFFFFFFF.
            return Convert.ToBoolean(((x >= F32_VALUE_ONE) && (x != 0xFFFFFFFF)));
        }

        // #define IS_F32_MZ( x ) ( ((x)>=F32_VALUE_075) && ((x) != (unsigned long)0xFFFFFFFF) )
        [return: MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)]
        static public bool IS_F32_MZ(uint x)
        {
            return Convert.ToBoolean(((x >= F32_VALUE_075) && (x != 0xFFFFFFFF)));
        }

        // #define IS_PRECURSOR( x ) ( (((x)>=F32_VALUE_ONE) && ((x) != (unsigned long)0xFFFFFFFF)) || ((PREC_MZ_ONE <= (x)) && ((x) < F32_VALUE_075)) )
        [return: MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)]
        static public bool IS_PRECURSOR(uint x)
        {
            // Accepts either of two forms: a value at or above F32_VALUE_ONE other than
            // 0xFFFFFFFF, or a plain integer from PREC_MZ_ONE up to, but not including,
            // F32_VALUE_075.
            return Convert.ToBoolean((((x >= F32_VALUE_ONE) && (x != 0xFFFFFFFF)) || ((PREC_MZ_ONE <= x) && (x < F32_VALUE_075))));
        }

        static public double PRECUR_MZ_TO_DBL(uint x)
        {
            // Values at or above F32_VALUE_075 go through the native conversion. Smaller values
            // are read as hundredths, so 12345 gives 123.45.
            if ((x >= F32_VALUE_075) && (x != 0xFFFFFFFF))
                return NISTMSCL.NativeHelpers.NISTMS_F32_TO_DBL(x);
            else
                return ((double)x * 0.01);
        }

        // #define LIB_NUM( x )               ( *(x) >> 28 )
        static public int LIB_NUM(ref int x)
        {
            // The cast to uint makes the shift logical, so the result is the top four bits, 0 to
            // 15, even when x is negative; 0x3000_0010 gives 3.
            return (int)((uint)x >> 28);
        }

        // #define LIB_LOC( x )               ( *(x) & 0x0FFFFFFF )
        static public int LIB_LOC(ref int x)
        {
            // Keeps the low 28 bits; 0x3000_0010 gives 0x10.
            return (x & 0x0FFFFFFF);
        }

        static public int LIB_FTYPE(ref int x)
        {
            return 0;
        }

        // #define LIB_RECLOC( loc, lib, ftype )                 ( ((lib) << 24 | (loc)) & 0x0FFFFFFF )
        static public int LIB_RECLOC(int loc, int lib, int ftype)
        {
            // The mask clears the top four bits of the combined value.
            return ((lib << 24 | loc) & 0x0FFFFFFF);
        }

        /// <summary>
        /// Returns the part of s from pos up to the first '\0' at or after pos, cut to maxlen
        /// characters when maxlen is not negative. Returns null when s is null or pos is at or past
        /// its end.
        /// </summary>
        static public string RemZeroTerm(string s, int pos, int maxlen)
        {
            if (s == null)
                return null;
            int len = s.Length;
            if (len <= pos)
                return null;
            int end = s.IndexOf('\0', pos);
            if (end == -1)
                end = len;
            // Example: s "AB\0CD", pos 0 and maxlen 10 give end 2, so maxlen becomes 2 and the
            // result is "AB". A negative maxlen always takes the full length up to end.
            if (maxlen < 0 || end - pos < maxlen)
                maxlen = end - pos;
            string res;
            // The original string is returned as is only when the piece spans all of it, which
            // requires pos 0 and no '\0'.
            if (maxlen == len)
                res = s;
            else
                res = s.Substring(pos, maxlen);
            return res;
        }
        /// <summary>
        /// Returns the chars before the first '\0'. A leading '\0', or no '\0' at all, gives an
        /// empty string.
        /// </summary>
        static public string ZeroTermWCharToString(char[] w)
        {
            int pos = Array.IndexOf(w, '\0');
            if (pos > 0)
                return new string(w, 0, pos);
            return "";
        }
    }
}
