/*
 * Holds the COM class identifiers (the CLSIDs region) and interface identifiers (the IID region)
 * as public static readonly Guid fields, each built once from its numeric parts when the type is
 * first touched. Because they are readonly fields and not const, they cannot be used where C#
 * requires a compile-time constant, such as attribute arguments or switch case labels. Guid is a
 * struct, so any code that reads a field gets its own copy, and assigning to that copy never
 * changes the shared value. CLSID_CCreateISOInfo and IID_ICreateISOInfo are built from identical
 * arguments, so they compare equal and hash to the same key.
 */
using System;

namespace Syromex.Multimedia.Interfaces
{
    /// <summary>
    /// Each identifier uses the Guid constructor that takes one 32-bit value, two 16-bit values and
    /// eight single bytes, in that order. The string form prints the 32-bit and 16-bit parts as hex
    /// groups, then the first two bytes as the fourth group and the last six bytes as the fifth.
    /// For CLSID_CVideoPreview, 0x9D6FA29A, 0xD2DE and 0x4af5 give the first three groups, 0x90 and
    /// 0x18 give 9018, and 0x72 through 0x39 give 72C236FE9839. Short literals are zero-padded, so
    /// 0xe becomes 0E and 0x0 becomes 00, as in the CC00 ending of CLSID_CCreateISOInfo. The class
    /// has no instance members, so every field is reached through the type name.
    /// </summary>
    public class mmids
    {
        #region CLSIDs
        /// <summary>
        /// {9D6FA29A-D2DE-4af5-9018-72C236FE9839}
        /// </summary>
        public static readonly Guid CLSID_CVideoPreview =
            new System.Guid(0x9D6FA29A, 0xD2DE, 0x4af5, 0x90, 0x18, 0x72, 0xC2, 0x36, 0xFE, 0x98, 0x39);

        /// <summary>
        /// {E6842AD3-893D-403e-A60F-292569283F71}
        /// </summary>
        public static readonly Guid CLSID_CBatchConvProc =
            new System.Guid(0xE6842AD3, 0x893D, 0x403e, 0xA6, 0x0F, 0x29, 0x25, 0x69, 0x28, 0x3F, 0x71);

        /// <summary>
        /// {E91054AB-DBCA-4ba4-918C-8AD13751E216}
        /// </summary>
        public static readonly Guid CLSID_CEncMgr =
            new System.Guid(0xE91054AB, 0xDBCA, 0x4ba4, 0x91, 0x8C, 0x8A, 0xD1, 0x37, 0x51, 0xE2, 0x16);

        // Create ISO Info
        // {BBC69A65-D8D7-45d6-B254-7F0EB58ECC00}
        public static readonly Guid CLSID_CCreateISOInfo =
              new System.Guid(0xbbc69a65, 0xd8d7, 0x45d6, 0xb2, 0x54, 0x7f, 0xe, 0xb5, 0x8e, 0xcc, 0x0);

        // {B1E638E8-DF81-4273-B504-A774C411C210}
        public static readonly Guid CLSID_CMediaPlayer =
            new System.Guid(0xB1E638E8, 0xDF81, 0x4273, 0xB5, 0x04, 0xA7, 0x74, 0xC4, 0x11, 0xC2, 0x10);

        // {26ACAF84-A0F3-439c-A655-60E3CDC6A3F8}
        public static readonly System.Guid CLSID_CVolumeSetting =
            new System.Guid(0x26acaf84, 0xa0f3, 0x439c, 0xa6, 0x55, 0x60, 0xe3, 0xcd, 0xc6, 0xa3, 0xf8);

        // {B9C21899-6DC4-40bd-B372-7DE5C4E3A0DF}
        public static readonly System.Guid CLSID_CVideoEffect =
            new System.Guid(0xb9c21899, 0x6dc4, 0x40bd, 0xb3, 0x72, 0x7d, 0xe5, 0xc4, 0xe3, 0xa0, 0xdf);

        // {67E6D8EC-7A6E-4017-9A80-61D34E5F3B8E}
        public static readonly Guid CLSID_CMediaConverter =
            new System.Guid(0x67e6d8ec, 0x7a6e, 0x4017, 0x9a, 0x80, 0x61, 0xd3, 0x4e, 0x5f, 0x3b, 0x8e);

        // {8666ECBD-5D50-41db-A111-44CF41D2E676}
        public static readonly System.Guid CLSID_CFileFormatInfos =
            new System.Guid(0x8666ecbd, 0x5d50, 0x41db, 0xa1, 0x11, 0x44, 0xcf, 0x41, 0xd2, 0xe6, 0x76);

        // {B197762A-3151-423b-ACB7-18F09E8178D4}
        public static readonly System.Guid CLSID_CVideoCompositor =
            new System.Guid(0xb197762a, 0x3151, 0x423b, 0xac, 0xb7, 0x18, 0xf0, 0x9e, 0x81, 0x78, 0xd4);

        // {E8B3EE24-A4F0-4b5a-ACA4-D579C701F34F}
        public static readonly System.Guid CLSID_CAudioFade =
            new System.Guid(0xe8b3ee24, 0xa4f0, 0x4b5a, 0xac, 0xa4, 0xd5, 0x79, 0xc7, 0x01, 0xf3, 0x4f);

        // {338ADB49-DF39-4586-BA6B-8DB3E7FDA644}
        public static readonly System.Guid CLSID_CAudioProcess =
            new System.Guid(0x338adb49, 0xdf39, 0x4586, 0xba, 0x6b, 0x8d, 0xb3, 0xe7, 0xfd, 0xa6, 0x44);

        // {F6342B07-B33E-4420-87BB-37D89205A096}
        public static readonly System.Guid CLSID_CAudioSlider =
            new System.Guid(0xf6342b07, 0xb33e, 0x4420, 0x87, 0xbb, 0x37, 0xd8, 0x92, 0x05, 0xa0, 0x96);

        // {F60B5D07-2488-41ec-A722-A121EF4A9D7F}
        public static readonly System.Guid CLSID_CVideoSlider =
            new System.Guid(0xf60b5d07, 0x2488, 0x41ec, 0xa7, 0x22, 0xa1, 0x21, 0xef, 0x4a, 0x9d, 0x7f);

        // {C7AEC061-636A-4d1a-AB17-BD4179D05D1D}
        public static readonly System.Guid CLSID_CVideoCrop =
            new System.Guid(0xc7aec061, 0x636a, 0x4d1a, 0xab, 0x17, 0xbd, 0x41, 0x79, 0xd0, 0x5d, 0x1d);

        // {79F6F440-F846-4489-8552-D9FC400DF925}
        public static readonly System.Guid CLSID_CVideoRotation =
            new System.Guid(0x79f6f440, 0xf846, 0x4489, 0x85, 0x52, 0xd9, 0xfc, 0x40, 0x0d, 0xf9, 0x25);

        // {EBD29CBF-407F-47b0-85FA-F8392A16B106}
        public static readonly System.Guid CLSID_CVideoResizer =
            new System.Guid(0xebd29cbf, 0x407f, 0x47b0, 0x85, 0xfa, 0xf8, 0x39, 0x2a, 0x16, 0xb1, 0x06);

        // {6B748ACA-DDC8-401d-8A69-17B26BDE9B52}
        public static readonly System.Guid CLSID_CPCSText =
            new System.Guid(0x6b748aca, 0xddc8, 0x401d, 0x8a, 0x69, 0x17, 0xb2, 0x6b, 0xde, 0x9b, 0x52);

        // {84B82F71-8A46-47c0-A084-43820E957119}
        public static readonly System.Guid CLSID_CSlideDecode =
            new System.Guid(0x84b82f71, 0x8a46, 0x47c0, 0xa0, 0x84, 0x43, 0x82, 0x0e, 0x95, 0x71, 0x19);

        // {10ECC53A-032C-45ee-A6AC-95BAA30C733B}
        public static readonly System.Guid CLSID_CVideoCopy =
           new System.Guid(0x10ecc53a, 0x32c, 0x45ee, 0xa6, 0xac, 0x95, 0xba, 0xa3, 0x0c, 0x73, 0x3b);


        // {AE303AB5-9548-453b-A5D7-DF4573E4691F}
        public static readonly System.Guid CLSID_CMediaDecoderMgr =
            new System.Guid(0xae303ab5, 0x9548, 0x453b, 0xa5, 0xd7, 0xdf, 0x45, 0x73, 0xe4, 0x69, 0x1f);

        // {73579C84-5EAE-428b-9315-267F70822797}
        public static readonly System.Guid CLSID_CPlayDecMgr =
            new System.Guid(0x73579c84, 0x5eae, 0x428b, 0x93, 0x15, 0x26, 0x7f, 0x70, 0x82, 0x27, 0x97);

        ///CLSID_CPlayStreamDecMgr {BE3E87DB-F6F0-47d6-B69D-225100FB1C6C}

        public static readonly Guid CLSID_CPlayStreamDecMgr =
               new System.Guid(0xBE3E87DB, 0xF6F0, 0x47d6, 0xB6, 0x9D, 0x22, 0x51, 0x00, 0xFB, 0x1C, 0x6C);

        /// <summary>
        /// CLSID_CMediaConverterEx {5385C078-7A14-460a-B913-80162A4C905B}
        /// </summary>
        public static readonly Guid CLSID_CMediaConverterEx =
                new System.Guid(0x5385C078, 0x7A14, 0x460a, 0xB9, 0x13, 0x80, 0x16, 0x2A, 0x4C, 0x90, 0x5B);

        /// <summary>
        /// Applying the same layout to these parts gives the string form
        /// {D01D7D68-55D6-4C7A-9411-0A92AC16AC99}, with 0x0A printed as 0A. The first part,
        /// 0xD01D7D68, is above int.MaxValue, so the unsigned constructor overload is the one
        /// selected here. The same applies to every other field whose first part starts at
        /// 0x80000000 or higher.
        /// </summary>
        public static readonly Guid CLSID_CMPVideoFilterBuilder =
            new System.Guid(0xD01D7D68, 0x55D6, 0x4C7A, 0x94, 0x11, 0x0A, 0x92, 0xAC, 0x16, 0xAC, 0x99);

        /// <summary>
        /// {d3bfaf9b-eb4d-4f6d-98a8-e537c7d259b9}
        /// </summary>
        public static readonly Guid CLSID_CMAudioPFilterBuilder =
            new System.Guid(0xD3BFAF9B, 0xEB4D, 0x4f6d, 0x98, 0xA8, 0xE5, 0x37, 0xC7, 0xD2, 0x59, 0xB9);

        /// <summary>
        /// {27464733-5643-440f-A88E-8DAE97673F58}
        /// </summary>
        public static readonly Guid CLSID_CAudioPackFrame =
            new System.Guid(0x27464733, 0x5643, 0x440f, 0xa8, 0x8e, 0x8d, 0xae, 0x97, 0x67, 0x3f, 0x58);
        #endregion

        #region DEFINE_GUID
        //IEncMgr:{EEBBE3FE-F6B9-48bb-A5D6-64AA9DFC6147}
        public static readonly System.Guid IID_IEncMgr =
            new System.Guid(0xEEBBE3FE, 0xF6B9, 0x48bb, 0xA5, 0xD6, 0x64, 0xAA, 0x9D, 0xFC, 0x61, 0x47);

        /// <summary>
        /// IID_IMediaDecoderMgr
        /// </summary>
        public static readonly System.Guid IID_IMediaDecoderMgr =
            new System.Guid(0x19625B89, 0x79DE, 0x4189, 0x9D, 0x48, 0xB6, 0xDB, 0x96, 0x04, 0xA9, 0x48);

        /// <summary>
        /// IID_IPlayDecMgr
        /// </summary>
        public static readonly System.Guid IID_IPlayDecMgr =
            new System.Guid(0x005e681f, 0xb76d, 0x4703, 0x88, 0x7d, 0x71, 0xf1, 0x7b, 0x44, 0x47, 0xec);

        /// <summary>
        /// IID_IMediaConverterEx {F216E5E6-F80E-4724-B89F-8885BA5CA415}
        /// </summary>
        public static readonly Guid IID_IMediaConverterEx =
                new System.Guid(0xF216E5E6, 0xF80E, 0x4724, 0xB8, 0x9F, 0x88, 0x85, 0xBA, 0x5C, 0xA4, 0x15);

        /// <summary>
        /// IID_IVideoFilterBuilder {8DBA9AEA-1C41-4848-8A4C-FBC5F241A357}
        /// </summary>
        public static readonly Guid IID_IVideoFilterBuilder =
                new System.Guid(0x8DBA9AEA, 0x1C41, 0x4848, 0x8A, 0x4C, 0xFB, 0xC5, 0xF2, 0x41, 0xA3, 0x57);

        /// <summary>
        /// IID_IAudioFilterBuilder {154ac660-3b6e-4bbe-b9a0-197ab6633ecf}
        /// </summary>
        public static readonly Guid IID_IAudioFilterBuilder =
                new System.Guid(0x154AC660, 0x3B6E, 0x4BBE, 0xB9, 0xA0, 0x19, 0x7A, 0xB6, 0x63, 0x3E, 0xCF);

        /// <summary>
        /// IID_IAudioPackFrame {187EC31D-9048-45ba-934B-013712FFB063}
        /// </summary>
        public static readonly Guid IID_IAudioPackFrame =
                new System.Guid(0x187EC31D, 0x9048, 0x45ba, 0x93, 0x4B, 0x01, 0x37, 0x12, 0xFF, 0xB0, 0x63);

        /// <summary> 
        //interface ICreateISOInfo {BBC69A65-D8D7-45d6-B254-7F0EB58ECC00}
        /// </summary>
        public static readonly Guid IID_ICreateISOInfo =
              new System.Guid(0xbbc69a65, 0xd8d7, 0x45d6, 0xb2, 0x54, 0x7f, 0xe, 0xb5, 0x8e, 0xcc, 0x0);

        // {DCCC29E6-3D7B-4706-89CC-5AEEC7E6C3CA}	
        public static readonly Guid IID_IIFOInfo =
              new System.Guid(0xdccc29e6, 0x3d7b, 0x4706, 0x89, 0xcc, 0x5a, 0xee, 0xc7, 0xe6, 0xc3, 0xca);

        /// <summary> IVideoOutput:{6681F423-FDE0-4b0d-A28E-A2AC18BBD84C}
        ///	
        /// </summary>
        public static readonly System.Guid IID_IVideoOutput =
            new System.Guid(0x6681F423, 0xFDE0, 0x4b0d, 0xA2, 0x8E, 0xA2, 0xAC, 0x18, 0xBB, 0xD8, 0x4C);

        /// <summary> IVideoInput:{CFD0C774-77D4-407d-BDFF-C9FE7B3E4303}
        ///	
        /// </summary>
        public static readonly System.Guid IID_IVideoInput =
            new System.Guid(0xCFD0C774, 0x77D4, 0x407d, 0xBD, 0xFF, 0xC9, 0xFE, 0x7B, 0x3E, 0x43, 0x3);

        /// <summary> IAudioOutput:{29545817-CF9C-4a7a-97E3-75B94FDD924A}
        ///	
        /// </summary>
        public static readonly System.Guid IID_IAudioOutput =
            new System.Guid(0x29545817, 0xCF9C, 0x4a7a, 0x97, 0xE3, 0x75, 0xB9, 0x4F, 0xDD, 0x92, 0x4A);

        /// <summary> IAudioInput:{0DDADBBB-6769-4844-97DC-065999C80370}
        ///	
        /// </summary>
        public static readonly System.Guid IID_IAudioInput =
            new System.Guid(0xDDADBBB, 0x6769, 0x4844, 0x97, 0xDC, 0x6, 0x59, 0x99, 0xC8, 0x3, 0x70);

        /// <summary> ISlideDecoder: {199843C7-0ABB-40cf-8849-1F7FD56A7AA0}
        ///	
        /// </summary>
        public static readonly System.Guid IID_ISlideDecoder =
            new System.Guid(0x199843c7, 0x0abb, 0x40cf, 0x88, 0x49, 0x1f, 0x7f, 0xd5, 0x6a, 0x7a, 0xa0);

        // {CFB40563-13EF-4fb4-9B52-FDBF7F7BDD84}
        public static readonly System.Guid IID_ISlideDecoderEX =
                new System.Guid(0xcfb40563, 0x13ef, 0x4fb4, 0x9b, 0x52, 0xfd, 0xbf, 0x7f, 0x7b, 0xdd, 0x84);

        /// <summary> ISubPicSetting: {32191B47-0EE9-4a20-9B44-F7F860AAD2D2}
        /// 
        /// </summary>
        public static readonly System.Guid IID_ISubPicSetting =
            new System.Guid(0x32191b47, 0xee9, 0x4a20, 0x9b, 0x44, 0xf7, 0xf8, 0x60, 0xaa, 0xd2, 0xd2);

        /// <summary> IMediaInfo: {9EE66635-E13F-4159-A303-062BB47FBF94}
        /// 
        /// </summary>
        public static readonly System.Guid IID_IMediaInfo =
            new System.Guid(0x9ee66635, 0xe13f, 0x4159, 0xa3, 0x3, 0x6, 0x2b, 0xb4, 0x7f, 0xbf, 0x94);

        /// <summary> IMetaDataInfo{E7F3D99D-8587-463f-9D1E-F56A55098FEA}
        /// 
        /// </summary>
        public static readonly System.Guid IID_IMetaDataInfo =
            new System.Guid(0xe7f3d99d, 0x8587, 0x463f, 0x9d, 0x1e, 0xf5, 0x6a, 0x55, 0x9, 0x8f, 0xea);

        /// <summary> IProgramInfos {8512F485-8B16-4c32-894E-044396FC5D2E}
        /// 
        /// </summary>
        public static readonly System.Guid IID_IProgramInfos =
            new System.Guid(0x8512f485, 0x8b16, 0x4c32, 0x89, 0x4e, 0x4, 0x43, 0x96, 0xfc, 0x5d, 0x2e);

        /// <summary> IProgramInfo {D5826CB5-CA71-4a68-85E4-E623A431183F}
        /// 
        /// </summary>
        public static readonly System.Guid IID_IProgramInfo =
            new System.Guid(0xd5826cb5, 0xca71, 0x4a68, 0x85, 0xe4, 0xe6, 0x23, 0xa4, 0x31, 0x18, 0x3f);

        //IID_ISubPicStreamInfos {9D0D04C7-C639-4715-938B-C22B79FA6713}
        public static readonly System.Guid IID_ISubPicStreamInfos =
            new System.Guid(0x9d0d04c7, 0xc639, 0x4715, 0x93, 0x8b, 0xc2, 0x2b, 0x79, 0xfa, 0x67, 0x13);

        //IID_ISubPicStreamInfo {A57DE4A9-0DCA-55E6-8370-712977C33F7B}
        public static readonly System.Guid IID_ISubPicStreamInfo =
            new System.Guid(0xa57de4a9, 0x0dca, 0x55e6, 0x83, 0x70, 0x71, 0x29, 0x77, 0xc3, 0x3f, 0x7b);

        /// <summary>
        ///  IVideoEffect: {ED926DF1-CD37-4ecb-AA48-F9219DA1C06C}
        /// </summary>
        public static readonly System.Guid IID_IVideoEffect =
            new System.Guid(0xed926df1, 0xcd37, 0x4ecb, 0xaa, 0x48, 0xf9, 0x21, 0x9d, 0xa1, 0xc0, 0x6c);

        /// <summary> IVolumeSetting {424B8B46-AC92-4ea3-AC6A-C25E4B72530D}
        /// 
        /// </summary>
        public static readonly System.Guid IID_IVolumeSetting =
            new System.Guid(0x424b8b46, 0xac92, 0x4ea3, 0xac, 0x6a, 0xc2, 0x5e, 0x4b, 0x72, 0x53, 0x0d);

        /// <summary>IVideoCompositor  {598DDC88-E79A-4f09-9986-9C81B8AF76C8}
        /// 
        /// </summary>
        public static readonly System.Guid IID_IVideoCompositor =
            new System.Guid(0x598ddc88, 0xe79a, 0x4f09, 0x99, 0x86, 0x9c, 0x81, 0xb8, 0xaf, 0x76, 0xc8);


        /// <summary>IVideoCompositonItem {399B3F5F-4573-46e1-9BEE-FAF4686C00DE}
        /// 
        /// </summary>
        public static readonly System.Guid IID_IVideoCompositonItem =
            new System.Guid(0x399b3f5f, 0x4573, 0x46e1, 0x9b, 0xee, 0xfa, 0xf4, 0x68, 0x6c, 0x0, 0xde);

        /// <summary>IAudioFade {229C4F8C-9042-4B23-B1E5-502A1C74D8A9}
        /// 
        /// </summary>
        public static readonly System.Guid IID_IAudioFade =
            new System.Guid(0x229c4f8c, 0x9042, 0x4b23, 0xb1, 0xe5, 0x50, 0x2a, 0x1c, 0x74, 0xd8, 0xa9);


        /*****IAudioProcess {3EFC3A7B-42C6-4D06-B0B4-7B89DA85418F}
         * 
         */
        public static readonly System.Guid IID_IAudioProcess =
            new System.Guid(0x3efc3a7b, 0x42c6, 0x4d06, 0xb0, 0xb4, 0x7b, 0x89, 0xda, 0x85, 0x41, 0x8f);

        /*****IAudioSlider {69A3EFE1-A20C-45BC-953F-6096C7E7A3E3}
         * 
         */
        public static readonly System.Guid IID_IAudioSlider =
            new System.Guid(0x69a3efe1, 0xa20c, 0x45bc, 0x95, 0x3f, 0x60, 0x96, 0xc7, 0xe7, 0xa3, 0xe3);


        /*****IVideoSlider {3FA42C7B-3D4F-424a-8038-A0AD5CA4C613}
         * 
         */
        public static readonly System.Guid IID_IVideoSlider =
            new System.Guid(0x3fa42c7b, 0x3d4f, 0x424a, 0x80, 0x38, 0xa0, 0xad, 0x5c, 0xa4, 0xc6, 0x13);

        /*****IVideoCrop {504EE5F6-A8F9-4445-971B-4904D87A9FB8}
        * 
        */
        public static readonly System.Guid IID_IVideoCrop =
            new System.Guid(0x504ee5f6, 0xa8f9, 0x4445, 0x97, 0x1b, 0x49, 0x04, 0xd8, 0x7a, 0x9f, 0xb8);


        /*****IVideoRotation {2331BA83-9E01-4007-A8B3-009077535504}
         * 
         */
        public static readonly System.Guid IID_IVideoRotation =
            new System.Guid(0x2331ba83, 0x9e01, 0x4007, 0xa8, 0xb3, 0x00, 0x90, 0x77, 0x53, 0x55, 0x04);

        /*****IVideoResizer {1FB87596-E109-4dc8-9D60-399206956AA7}
         * 
         */
        public static readonly System.Guid IID_IVideoResizer =
            new System.Guid(0x1fb87596, 0xe109, 0x4dc8, 0x9d, 0x60, 0x39, 0x92, 0x06, 0x95, 0x6a, 0xa7);

        /*****IPCText {AC93DFF9-C0E0-4201-AE81-9EDC85F66C5B}
       * 
       */
        public static readonly System.Guid IID_IPCText =
            new System.Guid(0xac93dff9, 0xc0e0, 0x4201, 0xae, 0x81, 0x9e, 0xdc, 0x85, 0xf6, 0x6c, 0x5b);

        /*****IVideoCopy {601D3EE0-61E4-4f31-9967-59F87A0D563E}
        * 
        */
        public static readonly System.Guid IID_IVideoCopy =
            new System.Guid(0x601d3ee0, 0x61e4, 0x4f31, 0x99, 0x67, 0x59, 0xf8, 0x7a, 0x0d, 0x56, 0x3e);

        /// <summary>IMediaPlayer: {5C9F5EC0-9DA4-4472-BC8E-FAB100409341}
        /// </summary>
        public static readonly System.Guid IID_IMediaPlayer =
            new System.Guid(0x5c9f5ec0, 0x9da4, 0x4472, 0xbc, 0x8e, 0xfa, 0xb1, 0x00, 0x40, 0x93, 0x41);

        /// <summary>IPlayerViewMgr {CA9ECA00-2CFC-44da-916E-BE10C8F3AC8B}
        /// 
        /// </summary>
        public static readonly System.Guid IID_IPlayerViewMgr =
            new System.Guid(0xca9eca00, 0x2cfc, 0x44da, 0x91, 0x6e, 0xbe, 0x10, 0xc8, 0xf3, 0xac, 0x8b);

        /// <summary> IPlayerView {829638BC-F662-4611-8DDB-E9B0C642B5E7}
        /// 
        /// </summary>
        public static readonly System.Guid IID_IPlayerView =
            new System.Guid(0x829638BC, 0xF662, 0x4611, 0x8D, 0xDB, 0xE9, 0xB0, 0xC6, 0x42, 0xB5, 0xE7);

        /// <summary> IMediaConverter {747F616A-D106-46C3-AFEA-CC437BBD265A}
        /// 
        /// </summary>
        public static readonly System.Guid IID_IMediaConverter =
            new System.Guid(0x747f616a, 0xd106, 0x46c3, 0xaf, 0xea, 0xcc, 0x43, 0x7b, 0xbd, 0x26, 0x5a);

        /// <summary> IFileFormatInfo {04633491-8D12-4897-B215-5FC53CFF3F5C}
        /// 
        /// </summary>
        public static readonly System.Guid IID_IFileFormatInfo =
            new System.Guid(0x04633491, 0x8d12, 0x4897, 0xb2, 0x15, 0x5f, 0xc5, 0x3c, 0xff, 0x3f, 0x5c);

        /// <summary> IFileFormatInfos {73BE80CB-CAFD-4b5c-9903-10D268DF2A3E}
        /// 
        /// </summary>
        public static readonly System.Guid IID_IFileFormatInfos =
            new System.Guid(0x73be80cb, 0xcafd, 0x4b5c, 0x99, 0x3, 0x10, 0xd2, 0x68, 0xdf, 0x2a, 0x3e);

        /// <summary> IEncoderInfo {703BB06E-F238-4d60-A8C3-B28BC0DE102B}
        /// 
        /// </summary>
        public static readonly System.Guid IID_IEncoderInfo =
            new System.Guid(0x703bb06e, 0xf238, 0x4d60, 0xa8, 0xc3, 0xb2, 0x8b, 0xc0, 0xde, 0x10, 0x2b);


        /// <summary> IEncoderInfos {C795F661-A5AB-43b1-B77D-185A2F75A777}
        /// 
        /// </summary>
        public static readonly System.Guid IID_IEncoderInfos =
            new System.Guid(0xc795f661, 0xa5ab, 0x43b1, 0xb7, 0x7d, 0x18, 0x5a, 0x2f, 0x75, 0xa7, 0x77);

        /// <summary> ITextItem {51AA9DB1-E1BE-463b-A98F-E49AFC440BEA}
        /// 
        /// </summary>
        public static readonly System.Guid IID_ITextItem =
            new System.Guid(0x51aa9db1, 0xe1be, 0x463b, 0xa9, 0x8f, 0xe4, 0x9a, 0xfc, 0x44, 0xb, 0xea);

        /// <summary> IBatchConvProc {37F9D353-31FB-413c-8A1F-79DD557C7174}
        /// 
        /// </summary>
        public static readonly System.Guid IID_IBatchConvProc =
            new System.Guid(0x37f9d353, 0x31fb, 0x413c, 0x8a, 0x1f, 0x79, 0xdd, 0x55, 0x7c, 0x71, 0x74);

        /// <summary> IVideoPreview {BD146A79-EC52-45cf-9248-D1072EAFE5C1}
        /// 
        /// </summary>
        public static readonly System.Guid IID_IVideoPreview =
            new System.Guid(0xbd146a79, 0xec52, 0x45cf, 0x92, 0x48, 0xd1, 0x07, 0x2e, 0xaf, 0xe5, 0xc1);
        #endregion
    }
}
