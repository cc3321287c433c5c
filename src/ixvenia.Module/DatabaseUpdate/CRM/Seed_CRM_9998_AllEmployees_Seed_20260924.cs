/*
 * Creates a login account for each entry in a fixed, in-memory list of 560 employee records, as a
 * one-off database update script that implements IUpdateScript. Run first makes sure a Country and
 * a Company exist. It then resolves the UserManager service, finds the role named default, and
 * finds or builds the Benutzer role, keeping both roles and the manager in fields. Only after that
 * does it loop over Employees and call AddUser, which reads those fields, so this order is
 * required. Each step looks an object up before creating it, so running the script again only adds
 * what is missing. Any exception ends the run, and its message becomes the return value.
 */
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Security;
using DevExpress.ExpressApp.Security.Strategy;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.BaseImpl;
using DevExpress.Persistent.BaseImpl.PermissionPolicy;
using QuareRix.UpdateScripts.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using ixvenia.Module.BusinessObjects;
using ixvenia.Module.BusinessObjects.CRM;
using ixvenia.Module.BusinessObjects.System;
using ixvenia.Module.Code.Security;
using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.ExpressApp.DC;

namespace ixvenia.Module.DatabaseUpdate.CRM
{
    /// <summary>
    /// Creates one login user per employee record.
    /// Existing users are left unchanged and skipped.
    /// </summary>
    public class Seed_CRM_9998_AllEmployees_Seed_20260924 : IUpdateScript
    {
        /// <summary>
        /// Holds the role returned by CreateBenutzerRole. Run assigns it before the loop, and
        /// AddUser adds it to every user it creates. It stays null until Run sets it, so AddUser
        /// only works after Run has reached that step.
        /// </summary>
        private PermissionPolicyRole userRole;
        /// <summary>
        /// Set in Run by a trimmed, case-insensitive name match. This script never creates this
        /// role; it only looks it up. AddUser adds the value stored here to each new user next to
        /// userRole.
        /// </summary>
        private PermissionPolicyRole defaultRole;
        /// <summary>
        /// Taken from the object space's ServiceProvider in Run. AddUser uses it both to find a
        /// user by name and to create one. GetRequiredService throws when no UserManager is
        /// registered, and Run's catch turns that into the returned message before any role or user
        /// work starts.
        /// </summary>
        private UserManager userManager;

        /// <summary>
        /// Employee records to import.
        /// </summary>
        public static readonly IReadOnlyList<AllEmployeeImportRecord> Employees = new[]
        {
            new AllEmployeeImportRecord("Name001", null, "Given001", "user001@fabrikam.example"),
            new AllEmployeeImportRecord("Name002", null, "Given002", "user002@fabrikam.example"),
            new AllEmployeeImportRecord("Name003", null, "Given003", "user003@fabrikam.example"),
            new AllEmployeeImportRecord("Name004", null, "Given004", "user004@fabrikam.example"),
            new AllEmployeeImportRecord("Name005", null, "Given005", "user005@fabrikam.example"),
            new AllEmployeeImportRecord("Name006", null, "Given006", "user006@fabrikam.example"),
            new AllEmployeeImportRecord("Name007", null, "Given007", "user007@fabrikam.example"),
            new AllEmployeeImportRecord("Name008", null, "Given008", "user008@fabrikam.example"),
            new AllEmployeeImportRecord("Name009", null, "Given009", "user009@fabrikam.example"),
            new AllEmployeeImportRecord("Name010", null, "Given010", "user010@fabrikam.example"),
            new AllEmployeeImportRecord("Name011", null, "Given011", "user011@fabrikam.example"),
            new AllEmployeeImportRecord("Name012", null, "Given012", "user012@fabrikam.example"),
            new AllEmployeeImportRecord("Name013", null, "Given013", "user013@fabrikam.example"),
            new AllEmployeeImportRecord("Name014", null, "Given014", "user014@fabrikam.example"),
            new AllEmployeeImportRecord("Name015", null, "Given015", "user015@fabrikam.example"),
            new AllEmployeeImportRecord("Name016", null, "Given016", "user016@fabrikam.example"),
            new AllEmployeeImportRecord("Name017", null, "Given017", "user017@fabrikam.example"),
            new AllEmployeeImportRecord("Name018", null, "Given018", "user018@fabrikam.example"),
            new AllEmployeeImportRecord("Name019", null, "Given019", "user019@fabrikam.example"),
            new AllEmployeeImportRecord("Name020", null, "Given020", "user020@fabrikam.example"),
            new AllEmployeeImportRecord("Name021", null, "Given021", "user021@fabrikam.example"),
            new AllEmployeeImportRecord("Name022", null, "Given022", "user022@fabrikam.example"),
            new AllEmployeeImportRecord("Name023", null, "Given023", "user023@fabrikam.example"),
            new AllEmployeeImportRecord("Name024", null, "Given024", "user024@fabrikam.example"),
            new AllEmployeeImportRecord("Name025", null, "Given025", "user025@fabrikam.example"),
            new AllEmployeeImportRecord("Name026", null, "Given026", "user026@fabrikam.example"),
            new AllEmployeeImportRecord("Name027", null, "Given027", "user027@fabrikam.example"),
            new AllEmployeeImportRecord("Name028", null, "Given028", "user028@fabrikam.example"),
            new AllEmployeeImportRecord("Name029", null, "Given029", "user029@fabrikam.example"),
            new AllEmployeeImportRecord("Name030", null, "Given030", "user030@fabrikam.example"),
            new AllEmployeeImportRecord("Name031", null, "Given031", "user031@fabrikam.example"),
            new AllEmployeeImportRecord("Name032", null, "Given032", "user032@fabrikam.example"),
            new AllEmployeeImportRecord("Name033", null, "Given033", "user033@fabrikam.example"),
            new AllEmployeeImportRecord("Name034", null, "Given034", "user034@fabrikam.example"),
            new AllEmployeeImportRecord("Name035", null, "Given035", "user035@fabrikam.example"),
            new AllEmployeeImportRecord("Name036", null, "Given036", "user036@fabrikam.example"),
            new AllEmployeeImportRecord("Name037", null, "Given037", "user037@fabrikam.example"),
            new AllEmployeeImportRecord("Name038", null, "Given038", "user038@fabrikam.example"),
            new AllEmployeeImportRecord("Name039", null, "Given039", "user039@fabrikam.example"),
            new AllEmployeeImportRecord("Name040", null, "Given040", "user040@fabrikam.example"),
            new AllEmployeeImportRecord("Name041", null, "Given041", "user041@fabrikam.example"),
            new AllEmployeeImportRecord("Name042", null, "Given042", "user042@fabrikam.example"),
            new AllEmployeeImportRecord("Name043", null, "Given043", "user043@fabrikam.example"),
            new AllEmployeeImportRecord("Name044", null, "Given044", "user044@fabrikam.example"),
            new AllEmployeeImportRecord("Name045", null, "Given045", "user045@fabrikam.example"),
            new AllEmployeeImportRecord("Name046", null, "Given046", "user046@fabrikam.example"),
            new AllEmployeeImportRecord("Name047", null, "Given047", "user047@fabrikam.example"),
            new AllEmployeeImportRecord("Name048", null, "Given048", "user048@fabrikam.example"),
            new AllEmployeeImportRecord("Name049", null, "Given049", "user049@fabrikam.example"),
            new AllEmployeeImportRecord("Name050", null, "Given050", "user050@fabrikam.example"),
            new AllEmployeeImportRecord("Name051", null, "Given051", "user051@fabrikam.example"),
            new AllEmployeeImportRecord("Name052", null, "Given052", "user052@fabrikam.example"),
            new AllEmployeeImportRecord("Name053", null, "Given053", "user053@fabrikam.example"),
            new AllEmployeeImportRecord("Name054", null, "Given054", "user054@fabrikam.example"),
            new AllEmployeeImportRecord("Name055", null, "Given055", "user055@fabrikam.example"),
            new AllEmployeeImportRecord("Name056", null, "Given056", "user056@fabrikam.example"),
            new AllEmployeeImportRecord("Name057", null, "Given057", "user057@fabrikam.example"),
            new AllEmployeeImportRecord("Name058", null, "Given058", "user058@fabrikam.example"),
            new AllEmployeeImportRecord("Name059", null, "Given059", "user059@fabrikam.example"),
            new AllEmployeeImportRecord("Name060", null, "Given060", "user060@fabrikam.example"),
            new AllEmployeeImportRecord("Name061", null, "Given061", "user061@fabrikam.example"),
            new AllEmployeeImportRecord("Name062", null, "Given062", "user062@fabrikam.example"),
            new AllEmployeeImportRecord("Name063", null, "Given063", "user063@fabrikam.example"),
            new AllEmployeeImportRecord("Name064", null, "Given064", "user064@fabrikam.example"),
            new AllEmployeeImportRecord("Name065", null, "Given065", "user065@fabrikam.example"),
            new AllEmployeeImportRecord("Name066", null, "Given066", "user066@fabrikam.example"),
            new AllEmployeeImportRecord("Name067", null, "Given067", "user067@fabrikam.example"),
            new AllEmployeeImportRecord("Name068", null, "Given068", "user068@fabrikam.example"),
            new AllEmployeeImportRecord("Name069", null, "Given069", "user069@fabrikam.example"),
            new AllEmployeeImportRecord("Name070", null, "Given070", "user070@fabrikam.example"),
            new AllEmployeeImportRecord("Name071", null, "Given071", "user071@fabrikam.example"),
            new AllEmployeeImportRecord("Name072", null, "Given072", "user072@fabrikam.example"),
            new AllEmployeeImportRecord("Name073", null, "Given073", "user073@fabrikam.example"),
            new AllEmployeeImportRecord("Name074", null, "Given074", "user074@fabrikam.example"),
            new AllEmployeeImportRecord("Name075", null, "Given075", "user075@fabrikam.example"),
            new AllEmployeeImportRecord("Name076", null, "Given076", "user076@fabrikam.example"),
            new AllEmployeeImportRecord("Name077", null, "Given077", "user077@fabrikam.example"),
            new AllEmployeeImportRecord("Name078", null, "Given078", "user078@fabrikam.example"),
            new AllEmployeeImportRecord("Name079", null, "Given079", "user079@fabrikam.example"),
            new AllEmployeeImportRecord("Name080", null, "Given080", "user080@fabrikam.example"),
            new AllEmployeeImportRecord("Name081", null, "Given081", "user081@fabrikam.example"),
            new AllEmployeeImportRecord("Name082", null, "Given082", "user082@fabrikam.example"),
            new AllEmployeeImportRecord("Name083", null, "Given083", "user083@fabrikam.example"),
            new AllEmployeeImportRecord("Name084", null, "Given084", "user084@fabrikam.example"),
            new AllEmployeeImportRecord("Name085", null, "Given085", "user085@fabrikam.example"),
            new AllEmployeeImportRecord("Name086", null, "Given086", "user086@fabrikam.example"),
            new AllEmployeeImportRecord("Name087", null, "Given087", "user087@fabrikam.example"),
            new AllEmployeeImportRecord("Name088", null, "Given088", "user088@fabrikam.example"),
            new AllEmployeeImportRecord("Name089", null, "Given089", "user089@fabrikam.example"),
            new AllEmployeeImportRecord("Name090", null, "Given090", "user090@fabrikam.example"),
            new AllEmployeeImportRecord("Name091", null, "Given091", "user091@fabrikam.example"),
            new AllEmployeeImportRecord("Name092", null, "Given092", "user092@fabrikam.example"),
            new AllEmployeeImportRecord("Name093", null, "Given093", "user093@fabrikam.example"),
            new AllEmployeeImportRecord("Name094", null, "Given094", "user094@fabrikam.example"),
            new AllEmployeeImportRecord("Name095", null, "Given095", "user095@fabrikam.example"),
            new AllEmployeeImportRecord("Name096", null, "Given096", "user096@fabrikam.example"),
            new AllEmployeeImportRecord("Name097", null, "Given097", "user097@fabrikam.example"),
            new AllEmployeeImportRecord("Name098", null, "Given098", "user098@fabrikam.example"),
            new AllEmployeeImportRecord("Name099", "Middle099", "Given099", "user099@fabrikam.example"),
            new AllEmployeeImportRecord("Name100", null, "Given100", "user100@fabrikam.example"),
            new AllEmployeeImportRecord("Name101", null, "Given101", "user101@fabrikam.example"),
            new AllEmployeeImportRecord("Name102", null, "Given102", "user102@fabrikam.example"),
            new AllEmployeeImportRecord("Name103", null, "Given103", "user103@fabrikam.example"),
            new AllEmployeeImportRecord("Name104", null, "Given104", "user104@fabrikam.example"),
            new AllEmployeeImportRecord("Name105", null, "Given105", "user105@fabrikam.example"),
            new AllEmployeeImportRecord("Name106", null, "Given106", "user106@fabrikam.example"),
            new AllEmployeeImportRecord("Name107", null, "Given107", "user107@fabrikam.example"),
            new AllEmployeeImportRecord("Name108", null, "Given108", "user108@fabrikam.example"),
            new AllEmployeeImportRecord("Name109", null, "Given109", "user109@fabrikam.example"),
            new AllEmployeeImportRecord("Name110", null, "Given110", "user110@fabrikam.example"),
            new AllEmployeeImportRecord("Name111", null, "Given111", "user111@fabrikam.example"),
            new AllEmployeeImportRecord("Name112", null, "Given112", "user112@fabrikam.example"),
            new AllEmployeeImportRecord("Name113", null, "Given113", "user113@fabrikam.example"),
            new AllEmployeeImportRecord("Name114", null, "Given114", "user114@fabrikam.example"),
            new AllEmployeeImportRecord("Name115", null, "Given115", "user115@fabrikam.example"),
            new AllEmployeeImportRecord("Name116", null, "Given116", "user116@fabrikam.example"),
            new AllEmployeeImportRecord("Name117", null, "Given117", "user117@fabrikam.example"),
            new AllEmployeeImportRecord("Name118", null, "Given118", "user118@fabrikam.example"),
            new AllEmployeeImportRecord("Name119", null, "Given119", "user119@fabrikam.example"),
            new AllEmployeeImportRecord("Name120", null, "Given120", "user120@fabrikam.example"),
            new AllEmployeeImportRecord("Name121", null, "Given121", "user121@fabrikam.example"),
            new AllEmployeeImportRecord("Name122", null, "Given122", "user122@fabrikam.example"),
            new AllEmployeeImportRecord("Name123", null, "Given123", "user123@fabrikam.example"),
            new AllEmployeeImportRecord("Name124", null, "Given124", "user124@fabrikam.example"),
            new AllEmployeeImportRecord("Name125", null, "Given125", "user125@fabrikam.example"),
            new AllEmployeeImportRecord("Name126", null, "Given126", "user126@fabrikam.example"),
            new AllEmployeeImportRecord("Name127", null, "Given127", "user127@fabrikam.example"),
            new AllEmployeeImportRecord("Name128", null, "Given128", "user128@fabrikam.example"),
            new AllEmployeeImportRecord("Name129", null, "Given129", "user129@fabrikam.example"),
            new AllEmployeeImportRecord("Name130", null, "Given130", "user130@fabrikam.example"),
            new AllEmployeeImportRecord("Name131", null, "Given131", "user131@fabrikam.example"),
            new AllEmployeeImportRecord("Name132", null, "Given132", "user132@fabrikam.example"),
            new AllEmployeeImportRecord("Name133", null, "Given133", "user133@fabrikam.example"),
            new AllEmployeeImportRecord("Name134", null, "Given134", "user134@fabrikam.example"),
            new AllEmployeeImportRecord("Name135", null, "Given135", "user135@fabrikam.example"),
            new AllEmployeeImportRecord("Name136", null, "Given136", "user136@fabrikam.example"),
            new AllEmployeeImportRecord("Name137", null, "Given137", "user137@fabrikam.example"),
            new AllEmployeeImportRecord("Name138", null, "Given138", "user138@fabrikam.example"),
            new AllEmployeeImportRecord("Name139", null, "Given139", "user139@fabrikam.example"),
            new AllEmployeeImportRecord("Name140", null, "Given140", "user140@fabrikam.example"),
            new AllEmployeeImportRecord("Name141", null, "Given141", "user141@fabrikam.example"),
            new AllEmployeeImportRecord("Name142", null, "Given142", "user142@fabrikam.example"),
            new AllEmployeeImportRecord("Name143", null, "Given143", "user143@fabrikam.example"),
            new AllEmployeeImportRecord("Name144", null, "Given144", "user144@fabrikam.example"),
            new AllEmployeeImportRecord("Name145", null, "Given145", "user145@fabrikam.example"),
            new AllEmployeeImportRecord("Name146", null, "Given146", "user146@fabrikam.example"),
            new AllEmployeeImportRecord("Name147", null, "Given147", "user147@fabrikam.example"),
            new AllEmployeeImportRecord("Name148", null, "Given148", "user148@fabrikam.example"),
            new AllEmployeeImportRecord("Name149", null, "Given149", "user149@fabrikam.example"),
            new AllEmployeeImportRecord("Name150", null, "Given150", "user150@fabrikam.example"),
            new AllEmployeeImportRecord("Name151", null, "Given151", "user151@fabrikam.example"),
            new AllEmployeeImportRecord("Name152", null, "Given152", "user152@fabrikam.example"),
            new AllEmployeeImportRecord("Name153", null, "Given153", "user153@fabrikam.example"),
            new AllEmployeeImportRecord("Name154", null, "Given154", "user154@fabrikam.example"),
            new AllEmployeeImportRecord("Name155", null, "Given155", "user155@fabrikam.example"),
            new AllEmployeeImportRecord("Name156", null, "Given156", "user156@fabrikam.example"),
            new AllEmployeeImportRecord("Name157", null, "Given157", "user157@fabrikam.example"),
            new AllEmployeeImportRecord("Name158", null, "Given158", "user158@fabrikam.example"),
            new AllEmployeeImportRecord("Name159", null, "Given159", "user159@fabrikam.example"),
            new AllEmployeeImportRecord("Name160", null, "Given160", "user160@fabrikam.example"),
            new AllEmployeeImportRecord("Name161", null, "Given161", "user161@fabrikam.example"),
            new AllEmployeeImportRecord("Name162", null, "Given162", "user162@fabrikam.example"),
            new AllEmployeeImportRecord("Name163", null, "Given163", "user163@fabrikam.example"),
            new AllEmployeeImportRecord("Name164", null, "Given164", "user164@fabrikam.example"),
            new AllEmployeeImportRecord("Name165", null, "Given165", "user165@fabrikam.example"),
            new AllEmployeeImportRecord("Name166", null, "Given166", "user166@fabrikam.example"),
            new AllEmployeeImportRecord("Name167", null, "Given167", "user167@fabrikam.example"),
            new AllEmployeeImportRecord("Name168", null, "Given168", "user168@fabrikam.example"),
            new AllEmployeeImportRecord("Name169", null, "Given169", "user169@fabrikam.example"),
            new AllEmployeeImportRecord("Name170", null, "Given170", "user170@fabrikam.example"),
            new AllEmployeeImportRecord("Name171", null, "Given171", "user171@fabrikam.example"),
            new AllEmployeeImportRecord("Name172", null, "Given172", "user172@fabrikam.example"),
            new AllEmployeeImportRecord("Name173", null, "Given173", "user173@fabrikam.example"),
            new AllEmployeeImportRecord("Name174", null, "Given174", "user174@fabrikam.example"),
            new AllEmployeeImportRecord("Name175", null, "Given175", "user175@fabrikam.example"),
            new AllEmployeeImportRecord("Name176", null, "Given176", "user176@fabrikam.example"),
            new AllEmployeeImportRecord("Name177", null, "Given177", "user177@fabrikam.example"),
            new AllEmployeeImportRecord("Name178", null, "Given178", "user178@fabrikam.example"),
            new AllEmployeeImportRecord("Name179", null, "Given179", "user179@fabrikam.example"),
            new AllEmployeeImportRecord("Name180", null, "Given180", "user180@fabrikam.example"),
            new AllEmployeeImportRecord("Name181", null, "Given181", "user181@fabrikam.example"),
            new AllEmployeeImportRecord("Name182", null, "Given182", "user182@fabrikam.example"),
            new AllEmployeeImportRecord("Name183", null, "Given183", "user183@fabrikam.example"),
            new AllEmployeeImportRecord("Name184", null, "Given184", "user184@fabrikam.example"),
            new AllEmployeeImportRecord("Name185", null, "Given185", "user185@fabrikam.example"),
            new AllEmployeeImportRecord("Name186", null, "Given186", "user186@fabrikam.example"),
            new AllEmployeeImportRecord("Name187", null, "Given187", "user187@fabrikam.example"),
            new AllEmployeeImportRecord("Name188", null, "Given188", "user188@fabrikam.example"),
            new AllEmployeeImportRecord("Name189", null, "Given189", "user189@fabrikam.example"),
            new AllEmployeeImportRecord("Name190", null, "Given190", "user190@fabrikam.example"),
            new AllEmployeeImportRecord("Name191", null, "Given191", "user191@fabrikam.example"),
            new AllEmployeeImportRecord("Name192", null, "Given192", "user192@fabrikam.example"),
            new AllEmployeeImportRecord("Name193", null, "Given193", "user193@fabrikam.example"),
            new AllEmployeeImportRecord("Name194", null, "Given194", "user194@fabrikam.example"),
            new AllEmployeeImportRecord("Name195", null, "Given195", "user195@fabrikam.example"),
            new AllEmployeeImportRecord("Name196", null, "Given196", "user196@fabrikam.example"),
            new AllEmployeeImportRecord("Name197", null, "Given197", "user197@fabrikam.example"),
            new AllEmployeeImportRecord("Name198", null, "Given198", "user198@fabrikam.example"),
            new AllEmployeeImportRecord("Name199", null, "Given199", "user199@fabrikam.example"),
            new AllEmployeeImportRecord("Name200", null, "Given200", "user200@fabrikam.example"),
            new AllEmployeeImportRecord("Name201", null, "Given201", "user201@fabrikam.example"),
            new AllEmployeeImportRecord("Name202", null, "Given202", "user202@fabrikam.example"),
            new AllEmployeeImportRecord("Name203", null, "Given203", "user203@fabrikam.example"),
            new AllEmployeeImportRecord("Name204", null, "Given204", "user204@fabrikam.example"),
            new AllEmployeeImportRecord("Name205", null, "Given205", "user205@fabrikam.example"),
            new AllEmployeeImportRecord("Name206", null, "Given206", "user206@fabrikam.example"),
            new AllEmployeeImportRecord("Name207", null, "Given207", "user207@fabrikam.example"),
            new AllEmployeeImportRecord("Name208", null, "Given208", "user208@fabrikam.example"),
            new AllEmployeeImportRecord("Name209", null, "Given209", "user209@fabrikam.example"),
            new AllEmployeeImportRecord("Name210", null, "Given210", "user210@fabrikam.example"),
            new AllEmployeeImportRecord("Name211", null, "Given211", "user211@fabrikam.example"),
            new AllEmployeeImportRecord("Name212", null, "Given212", "user212@fabrikam.example"),
            new AllEmployeeImportRecord("Name213", null, "Given213", "user213@fabrikam.example"),
            new AllEmployeeImportRecord("Name214", null, "Given214", "user214@fabrikam.example"),
            new AllEmployeeImportRecord("Name215", null, "Given215", "user215@fabrikam.example"),
            new AllEmployeeImportRecord("Name216", null, "Given216", "user216@fabrikam.example"),
            new AllEmployeeImportRecord("Name217", null, "Given217", "user217@fabrikam.example"),
            new AllEmployeeImportRecord("Name218", null, "Given218", "user218@fabrikam.example"),
            new AllEmployeeImportRecord("Name219", null, "Given219", "user219@fabrikam.example"),
            new AllEmployeeImportRecord("Name220", null, "Given220", "user220@fabrikam.example"),
            new AllEmployeeImportRecord("Name221", null, "Given221", "user221@fabrikam.example"),
            new AllEmployeeImportRecord("Name222", null, "Given222", "user222@fabrikam.example"),
            new AllEmployeeImportRecord("Name223", null, "Given223", "user223@fabrikam.example"),
            new AllEmployeeImportRecord("Name224", null, "Given224", "user224@fabrikam.example"),
            new AllEmployeeImportRecord("Name225", null, "Given225", "user225@fabrikam.example"),
            new AllEmployeeImportRecord("Name226", null, "Given226", "user226@fabrikam.example"),
            new AllEmployeeImportRecord("Name227", null, "Given227", "user227@fabrikam.example"),
            new AllEmployeeImportRecord("Name228", null, "Given228", "user228@fabrikam.example"),
            new AllEmployeeImportRecord("Name229", null, "Given229", "user229@fabrikam.example"),
            new AllEmployeeImportRecord("Name230", null, "Given230", "user230@fabrikam.example"),
            new AllEmployeeImportRecord("Name231", null, "Given231", "user231@fabrikam.example"),
            new AllEmployeeImportRecord("Name232", null, "Given232", "user232@fabrikam.example"),
            new AllEmployeeImportRecord("Name233", null, "Given233", "user233@fabrikam.example"),
            new AllEmployeeImportRecord("Name234", null, "Given234", "user234@fabrikam.example"),
            new AllEmployeeImportRecord("Name235", null, "Given235", "user235@fabrikam.example"),
            new AllEmployeeImportRecord("Name236", null, "Given236", "user236@fabrikam.example"),
            new AllEmployeeImportRecord("Name237", null, "Given237", "user237@fabrikam.example"),
            new AllEmployeeImportRecord("Name238", null, "Given238", "user238@fabrikam.example"),
            new AllEmployeeImportRecord("Name239", null, "Given239", "user239@fabrikam.example"),
            new AllEmployeeImportRecord("Name240", null, "Given240", "user240@fabrikam.example"),
            new AllEmployeeImportRecord("Name241", null, "Given241", "user241@fabrikam.example"),
            new AllEmployeeImportRecord("Name242", null, "Given242", "user242@fabrikam.example"),
            new AllEmployeeImportRecord("Name243", null, "Given243", "user243@fabrikam.example"),
            new AllEmployeeImportRecord("Name244", null, "Given244", "user244@fabrikam.example"),
            new AllEmployeeImportRecord("Name245", null, "Given245", "user245@fabrikam.example"),
            new AllEmployeeImportRecord("Name246", null, "Given246", "user246@fabrikam.example"),
            new AllEmployeeImportRecord("Name247", null, "Given247", "user247@fabrikam.example"),
            new AllEmployeeImportRecord("Name248", null, "Given248", "user248@fabrikam.example"),
            new AllEmployeeImportRecord("Name249", null, "Given249", "user249@fabrikam.example"),
            new AllEmployeeImportRecord("Name250", null, "Given250", "user250@fabrikam.example"),
            new AllEmployeeImportRecord("Name251", null, "Given251", "user251@fabrikam.example"),
            new AllEmployeeImportRecord("Name252", null, "Given252", "user252@fabrikam.example"),
            new AllEmployeeImportRecord("Name253", null, "Given253", "user253@fabrikam.example"),
            new AllEmployeeImportRecord("Name254", null, "Given254", "user254@fabrikam.example"),
            new AllEmployeeImportRecord("Name255", null, "Given255", "user255@fabrikam.example"),
            new AllEmployeeImportRecord("Name256", null, "Given256", "user256@fabrikam.example"),
            new AllEmployeeImportRecord("Name257", null, "Given257", "user257@fabrikam.example"),
            new AllEmployeeImportRecord("Name258", null, "Given258", "user258@fabrikam.example"),
            new AllEmployeeImportRecord("Name259", null, "Given259", "user259@fabrikam.example"),
            new AllEmployeeImportRecord("Name260", null, "Given260", "user260@fabrikam.example"),
            new AllEmployeeImportRecord("Name261", null, "Given261", "user261@fabrikam.example"),
            new AllEmployeeImportRecord("Name262", null, "Given262", "user262@fabrikam.example"),
            new AllEmployeeImportRecord("Name263", null, "Given263", "user263@fabrikam.example"),
            new AllEmployeeImportRecord("Name264", null, "Given264", "user264@fabrikam.example"),
            new AllEmployeeImportRecord("Name265", null, "Given265", "user265@fabrikam.example"),
            new AllEmployeeImportRecord("Name266", null, "Given266", "user266@fabrikam.example"),
            new AllEmployeeImportRecord("Name267", null, "Given267", "user267@fabrikam.example"),
            new AllEmployeeImportRecord("Name268", null, "Given268", "user268@fabrikam.example"),
            new AllEmployeeImportRecord("Name269", null, "Given269", "user269@fabrikam.example"),
            new AllEmployeeImportRecord("Name270", null, "Given270", "user270@fabrikam.example"),
            new AllEmployeeImportRecord("Name271", null, "Given271", "user271@fabrikam.example"),
            new AllEmployeeImportRecord("Name272", null, "Given272", "user272@fabrikam.example"),
            new AllEmployeeImportRecord("Name273", null, "Given273", "user273@fabrikam.example"),
            new AllEmployeeImportRecord("Name274", null, "Given274", "user274@fabrikam.example"),
            new AllEmployeeImportRecord("Name275", null, "Given275", "user275@fabrikam.example"),
            new AllEmployeeImportRecord("Name276", null, "Given276", "user276@fabrikam.example"),
            new AllEmployeeImportRecord("Name277", null, "Given277", "user277@fabrikam.example"),
            new AllEmployeeImportRecord("Name278", null, "Given278", "user278@fabrikam.example"),
            new AllEmployeeImportRecord("Name279", null, "Given279", "user279@fabrikam.example"),
            new AllEmployeeImportRecord("Name280", null, "Given280", "user280@fabrikam.example"),
            new AllEmployeeImportRecord("Name281", null, "Given281", "user281@fabrikam.example"),
            new AllEmployeeImportRecord("Name282", null, "Given282", "user282@fabrikam.example"),
            new AllEmployeeImportRecord("Name283", null, "Given283", "user283@fabrikam.example"),
            new AllEmployeeImportRecord("Name284", null, "Given284", "user284@fabrikam.example"),
            new AllEmployeeImportRecord("Name285", null, "Given285", "user285@fabrikam.example"),
            new AllEmployeeImportRecord("Name286", null, "Given286", "user286@fabrikam.example"),
            new AllEmployeeImportRecord("Name287", null, "Given287", "user287@fabrikam.example"),
            new AllEmployeeImportRecord("Name288", null, "Given288", "user288@fabrikam.example"),
            new AllEmployeeImportRecord("Name289", null, "Given289", "user289@fabrikam.example"),
            new AllEmployeeImportRecord("Name290", null, "Given290", "user290@fabrikam.example"),
            new AllEmployeeImportRecord("Name291", null, "Given291", "user291@fabrikam.example"),
            new AllEmployeeImportRecord("Name292", null, "Given292", "user292@fabrikam.example"),
            new AllEmployeeImportRecord("Name293", null, "Given293", "user293@fabrikam.example"),
            new AllEmployeeImportRecord("Name294", null, "Given294", "user294@fabrikam.example"),
            new AllEmployeeImportRecord("Name295", null, "Given295", "user295@fabrikam.example"),
            new AllEmployeeImportRecord("Name296", null, "Given296", "user296@fabrikam.example"),
            new AllEmployeeImportRecord("Name297", null, "Given297", "user297@fabrikam.example"),
            new AllEmployeeImportRecord("Name298", null, "Given298", "user298@fabrikam.example"),
            new AllEmployeeImportRecord("Name299", null, "Given299", "user299@fabrikam.example"),
            new AllEmployeeImportRecord("Name300", null, "Given300", "user300@fabrikam.example"),
            new AllEmployeeImportRecord("Name301", null, "Given301", "user301@fabrikam.example"),
            new AllEmployeeImportRecord("Name302", null, "Given302", "user302@fabrikam.example"),
            new AllEmployeeImportRecord("Name303", null, "Given303", "user303@fabrikam.example"),
            new AllEmployeeImportRecord("Name304", null, "Given304", "user304@fabrikam.example"),
            new AllEmployeeImportRecord("Name305", null, "Given305", "user305@fabrikam.example"),
            new AllEmployeeImportRecord("Name306", null, "Given306", "user306@fabrikam.example"),
            new AllEmployeeImportRecord("Name307", null, "Given307", "user307@fabrikam.example"),
            new AllEmployeeImportRecord("Name308", null, "Given308", "user308@fabrikam.example"),
            new AllEmployeeImportRecord("Name309", null, "Given309", "user309@fabrikam.example"),
            new AllEmployeeImportRecord("Name310", null, "Given310", "user310@fabrikam.example"),
            new AllEmployeeImportRecord("Name311", null, "Given311", "user311@fabrikam.example"),
            new AllEmployeeImportRecord("Name312", null, "Given312", "user312@fabrikam.example"),
            new AllEmployeeImportRecord("Name313", null, "Given313", "user313@fabrikam.example"),
            new AllEmployeeImportRecord("Name314", null, "Given314", "user314@fabrikam.example"),
            new AllEmployeeImportRecord("Name315", null, "Given315", "user315@fabrikam.example"),
            new AllEmployeeImportRecord("Name316", null, "Given316", "user316@fabrikam.example"),
            new AllEmployeeImportRecord("Name317", null, "Given317", "user317@fabrikam.example"),
            new AllEmployeeImportRecord("Name318", null, "Given318", "user318@fabrikam.example"),
            new AllEmployeeImportRecord("Name319", null, "Given319", "user319@fabrikam.example"),
            new AllEmployeeImportRecord("Name320", null, "Given320", "user320@fabrikam.example"),
            new AllEmployeeImportRecord("Name321", null, "Given321", "user321@fabrikam.example"),
            new AllEmployeeImportRecord("Name322", null, "Given322", "user322@fabrikam.example"),
            new AllEmployeeImportRecord("Name323", null, "Given323", "user323@fabrikam.example"),
            new AllEmployeeImportRecord("Name324", null, "Given324", "user324@fabrikam.example"),
            new AllEmployeeImportRecord("Name325", null, "Given325", "user325@fabrikam.example"),
            new AllEmployeeImportRecord("Name326", null, "Given326", "user326@fabrikam.example"),
            new AllEmployeeImportRecord("Name327", null, "Given327", "user327@fabrikam.example"),
            new AllEmployeeImportRecord("Name328", null, "Given328", "user328@fabrikam.example"),
            new AllEmployeeImportRecord("Name329", null, "Given329", "user329@fabrikam.example"),
            new AllEmployeeImportRecord("Name330", null, "Given330", "user330@fabrikam.example"),
            new AllEmployeeImportRecord("Name331", null, "Given331", "user331@fabrikam.example"),
            new AllEmployeeImportRecord("Name332", null, "Given332", "user332@fabrikam.example"),
            new AllEmployeeImportRecord("Name333", null, "Given333", "user333@fabrikam.example"),
            new AllEmployeeImportRecord("Name334", null, "Given334", "user334@fabrikam.example"),
            new AllEmployeeImportRecord("Name335", null, "Given335", "user335@fabrikam.example"),
            new AllEmployeeImportRecord("Name336", null, "Given336", "user336@fabrikam.example"),
            new AllEmployeeImportRecord("Name337", null, "Given337", "user337@fabrikam.example"),
            new AllEmployeeImportRecord("Name338", null, "Given338", "user338@fabrikam.example"),
            new AllEmployeeImportRecord("Name339", null, "Given339", "user339@fabrikam.example"),
            new AllEmployeeImportRecord("Name340", null, "Given340", "user340@fabrikam.example"),
            new AllEmployeeImportRecord("Name341", null, "Given341", "user341@fabrikam.example"),
            new AllEmployeeImportRecord("Name342", null, "Given342", "user342@fabrikam.example"),
            new AllEmployeeImportRecord("Name343", null, "Given343", "user343@fabrikam.example"),
            new AllEmployeeImportRecord("Name344", null, "Given344", "user344@fabrikam.example"),
            new AllEmployeeImportRecord("Name345", null, "Given345", "user345@fabrikam.example"),
            new AllEmployeeImportRecord("Name346", null, "Given346", "user346@fabrikam.example"),
            new AllEmployeeImportRecord("Name347", null, "Given347", "user347@fabrikam.example"),
            new AllEmployeeImportRecord("Name348", null, "Given348", "user348@fabrikam.example"),
            new AllEmployeeImportRecord("Name349", null, "Given349", "user349@fabrikam.example"),
            new AllEmployeeImportRecord("Name350", null, "Given350", "user350@fabrikam.example"),
            new AllEmployeeImportRecord("Name351", null, "Given351", "user351@fabrikam.example"),
            new AllEmployeeImportRecord("Name352", null, "Given352", "user352@fabrikam.example"),
            new AllEmployeeImportRecord("Name353", null, "Given353", "user353@fabrikam.example"),
            new AllEmployeeImportRecord("Name354", null, "Given354", "user354@fabrikam.example"),
            new AllEmployeeImportRecord("Name355", null, "Given355", "user355@fabrikam.example"),
            new AllEmployeeImportRecord("Name356", null, "Given356", "user356@fabrikam.example"),
            new AllEmployeeImportRecord("Name357", null, "Given357", "user357@fabrikam.example"),
            new AllEmployeeImportRecord("Name358", null, "Given358", "user358@fabrikam.example"),
            new AllEmployeeImportRecord("Name359", null, "Given359", "user359@fabrikam.example"),
            new AllEmployeeImportRecord("Name360", null, "Given360", "user360@fabrikam.example"),
            new AllEmployeeImportRecord("Name361", null, "Given361", "user361@fabrikam.example"),
            new AllEmployeeImportRecord("Name362", null, "Given362", "user362@fabrikam.example"),
            new AllEmployeeImportRecord("Name363", null, "Given363", "user363@fabrikam.example"),
            new AllEmployeeImportRecord("Name364", null, "Given364", "user364@fabrikam.example"),
            new AllEmployeeImportRecord("Name365", null, "Given365", "user365@fabrikam.example"),
            new AllEmployeeImportRecord("Name366", null, "Given366", "user366@fabrikam.example"),
            new AllEmployeeImportRecord("Name367", null, "Given367", "user367@fabrikam.example"),
            new AllEmployeeImportRecord("Name368", null, "Given368", "user368@fabrikam.example"),
            new AllEmployeeImportRecord("Name369", null, "Given369", "user369@fabrikam.example"),
            new AllEmployeeImportRecord("Name370", null, "Given370", "user370@fabrikam.example"),
            new AllEmployeeImportRecord("Name371", null, "Given371", "user371@fabrikam.example"),
            new AllEmployeeImportRecord("Name372", null, "Given372", "user372@fabrikam.example"),
            new AllEmployeeImportRecord("Name373", null, "Given373", "user373@fabrikam.example"),
            new AllEmployeeImportRecord("Name374", null, "Given374", "user374@fabrikam.example"),
            new AllEmployeeImportRecord("Name375", null, "Given375", "user375@fabrikam.example"),
            new AllEmployeeImportRecord("Name376", null, "Given376", "user376@fabrikam.example"),
            new AllEmployeeImportRecord("Name377", null, "Given377", "user377@fabrikam.example"),
            new AllEmployeeImportRecord("Name378", null, "Given378", "user378@fabrikam.example"),
            new AllEmployeeImportRecord("Name379", null, "Given379", "user379@fabrikam.example"),
            new AllEmployeeImportRecord("Name380", null, "Given380", "user380@fabrikam.example"),
            new AllEmployeeImportRecord("Name381", null, "Given381", "user381@fabrikam.example"),
            new AllEmployeeImportRecord("Name382", null, "Given382", "user382@fabrikam.example"),
            new AllEmployeeImportRecord("Name383", null, "Given383", "user383@fabrikam.example"),
            new AllEmployeeImportRecord("Name384", null, "Given384", "user384@fabrikam.example"),
            new AllEmployeeImportRecord("Name385", null, "Given385", "user385@fabrikam.example"),
            new AllEmployeeImportRecord("Name386", null, "Given386", "user386@fabrikam.example"),
            new AllEmployeeImportRecord("Name387", null, "Given387", "user387@fabrikam.example"),
            new AllEmployeeImportRecord("Name388", null, "Given388", "user388@fabrikam.example"),
            new AllEmployeeImportRecord("Name389", null, "Given389", "user389@fabrikam.example"),
            new AllEmployeeImportRecord("Name390", null, "Given390", "user390@fabrikam.example"),
            new AllEmployeeImportRecord("Name391", null, "Given391", "user391@fabrikam.example"),
            new AllEmployeeImportRecord("Name392", null, "Given392", "user392@fabrikam.example"),
            new AllEmployeeImportRecord("Name393", null, "Given393", "user393@fabrikam.example"),
            new AllEmployeeImportRecord("Name394", null, "Given394", "user394@fabrikam.example"),
            new AllEmployeeImportRecord("Name395", null, "Given395", "user395@fabrikam.example"),
            new AllEmployeeImportRecord("Name396", null, "Given396", "user396@fabrikam.example"),
            new AllEmployeeImportRecord("Name397", null, "Given397", "user397@fabrikam.example"),
            new AllEmployeeImportRecord("Name398", null, "Given398", "user398@fabrikam.example"),
            new AllEmployeeImportRecord("Name399", null, "Given399", "user399@fabrikam.example"),
            new AllEmployeeImportRecord("Name400", null, "Given400", "user400@fabrikam.example"),
            new AllEmployeeImportRecord("Name401", null, "Given401", "user401@fabrikam.example"),
            new AllEmployeeImportRecord("Name402", null, "Given402", "user402@fabrikam.example"),
            new AllEmployeeImportRecord("Name403", null, "Given403", "user403@fabrikam.example"),
            new AllEmployeeImportRecord("Name404", null, "Given404", "user404@fabrikam.example"),
            new AllEmployeeImportRecord("Name405", null, "Given405", "user405@fabrikam.example"),
            new AllEmployeeImportRecord("Name406", null, "Given406", "user406@fabrikam.example"),
            new AllEmployeeImportRecord("Name407", null, "Given407", "user407@fabrikam.example"),
            new AllEmployeeImportRecord("Name408", null, "Given408", "user408@fabrikam.example"),
            new AllEmployeeImportRecord("Name409", null, "Given409", "user409@fabrikam.example"),
            new AllEmployeeImportRecord("Name410", null, "Given410", "user410@fabrikam.example"),
            new AllEmployeeImportRecord("Name411", null, "Given411", "user411@fabrikam.example"),
            new AllEmployeeImportRecord("Name412", null, "Given412", "user412@fabrikam.example"),
            new AllEmployeeImportRecord("Name413", null, "Given413", "user413@fabrikam.example"),
            new AllEmployeeImportRecord("Name414", null, "Given414", "user414@fabrikam.example"),
            new AllEmployeeImportRecord("Name415", null, "Given415", "user415@fabrikam.example"),
            new AllEmployeeImportRecord("Name416", null, "Given416", "user416@fabrikam.example"),
            new AllEmployeeImportRecord("Name417", null, "Given417", "user417@fabrikam.example"),
            new AllEmployeeImportRecord("Name418", null, "Given418", "user418@fabrikam.example"),
            new AllEmployeeImportRecord("Name419", null, "Given419", "user419@fabrikam.example"),
            new AllEmployeeImportRecord("Name420", null, "Given420", "user420@fabrikam.example"),
            new AllEmployeeImportRecord("Name421", null, "Given421", "user421@fabrikam.example"),
            new AllEmployeeImportRecord("Name422", null, "Given422", "user422@fabrikam.example"),
            new AllEmployeeImportRecord("Name423", null, "Given423", "user423@fabrikam.example"),
            new AllEmployeeImportRecord("Name424", null, "Given424", "user424@fabrikam.example"),
            new AllEmployeeImportRecord("Name425", null, "Given425", "user425@fabrikam.example"),
            new AllEmployeeImportRecord("Name426", null, "Given426", "user426@fabrikam.example"),
            new AllEmployeeImportRecord("Name427", null, "Given427", "user427@fabrikam.example"),
            new AllEmployeeImportRecord("Name428", null, "Given428", "user428@fabrikam.example"),
            new AllEmployeeImportRecord("Name429", null, "Given429", "user429@fabrikam.example"),
            new AllEmployeeImportRecord("Name430", null, "Given430", "user430@fabrikam.example"),
            new AllEmployeeImportRecord("Name431", null, "Given431", "user431@fabrikam.example"),
            new AllEmployeeImportRecord("Name432", null, "Given432", "user432@fabrikam.example"),
            new AllEmployeeImportRecord("Name433", null, "Given433", "user433@fabrikam.example"),
            new AllEmployeeImportRecord("Name434", null, "Given434", "user434@fabrikam.example"),
            new AllEmployeeImportRecord("Name435", null, "Given435", "user435@fabrikam.example"),
            new AllEmployeeImportRecord("Name436", null, "Given436", "user436@fabrikam.example"),
            new AllEmployeeImportRecord("Name437", null, "Given437", "user437@fabrikam.example"),
            new AllEmployeeImportRecord("Name438", null, "Given438", "user438@fabrikam.example"),
            new AllEmployeeImportRecord("Name439", null, "Given439", "user439@fabrikam.example"),
            new AllEmployeeImportRecord("Name440", null, "Given440", "user440@fabrikam.example"),
            new AllEmployeeImportRecord("Name441", null, "Given441", "user441@fabrikam.example"),
            new AllEmployeeImportRecord("Name442", null, "Given442", "user442@fabrikam.example"),
            new AllEmployeeImportRecord("Name443", null, "Given443", "user443@fabrikam.example"),
            new AllEmployeeImportRecord("Name444", null, "Given444", "user444@fabrikam.example"),
            new AllEmployeeImportRecord("Name445", null, "Given445", "user445@fabrikam.example"),
            new AllEmployeeImportRecord("Name446", null, "Given446", "user446@fabrikam.example"),
            new AllEmployeeImportRecord("Name447", null, "Given447", "user447@fabrikam.example"),
            new AllEmployeeImportRecord("Name448", null, "Given448", "user448@fabrikam.example"),
            new AllEmployeeImportRecord("Name449", null, "Given449", "user449@fabrikam.example"),
            new AllEmployeeImportRecord("Name450", null, "Given450", "user450@fabrikam.example"),
            new AllEmployeeImportRecord("Name451", null, "Given451", "user451@fabrikam.example"),
            new AllEmployeeImportRecord("Name452", null, "Given452", "user452@fabrikam.example"),
            new AllEmployeeImportRecord("Name453", null, "Given453", "user453@fabrikam.example"),
            new AllEmployeeImportRecord("Name454", "Middle454", "Given454", "user454@fabrikam.example"),
            new AllEmployeeImportRecord("Name455", "Middle455", "Given455", "user455@fabrikam.example"),
            new AllEmployeeImportRecord("Name456", "Middle456", "Given456", "user456@fabrikam.example"),
            new AllEmployeeImportRecord("Name457", "Middle457", "Given457", "user457@fabrikam.example"),
            new AllEmployeeImportRecord("Name458", "Middle458", "Given458", "user458@fabrikam.example"),
            new AllEmployeeImportRecord("Name459", "Middle459", "Given459", "user459@fabrikam.example"),
            new AllEmployeeImportRecord("Name460", "Middle460", "Given460", "user460@fabrikam.example"),
            new AllEmployeeImportRecord("Name461", "Middle461", "Given461", "user461@fabrikam.example"),
            new AllEmployeeImportRecord("Name462", "Middle462", "Given462", "user462@fabrikam.example"),
            new AllEmployeeImportRecord("Name463", "Middle463", "Given463", "user463@fabrikam.example"),
            new AllEmployeeImportRecord("Name464", "Middle464", "Given464", "user464@fabrikam.example"),
            new AllEmployeeImportRecord("Name465", "Middle465", "Given465", "user465@fabrikam.example"),
            new AllEmployeeImportRecord("Name466", "Middle466", "Given466", "user466@fabrikam.example"),
            new AllEmployeeImportRecord("Name467", "Middle467", "Given467", "user467@fabrikam.example"),
            new AllEmployeeImportRecord("Name468", "Middle468", "Given468", "user468@fabrikam.example"),
            new AllEmployeeImportRecord("Name469", "Middle469", "Given469", "user469@fabrikam.example"),
            new AllEmployeeImportRecord("Name470", "Middle470", "Given470", "user470@fabrikam.example"),
            new AllEmployeeImportRecord("Name471", "Middle471", "Given471", "user471@fabrikam.example"),
            new AllEmployeeImportRecord("Name472", "Middle472", "Given472", "user472@fabrikam.example"),
            new AllEmployeeImportRecord("Name473", "Middle473", "Given473", "user473@fabrikam.example"),
            new AllEmployeeImportRecord("Name474", "Middle474", "Given474", "user474@fabrikam.example"),
            new AllEmployeeImportRecord("Name475", "Middle475", "Given475", "user475@fabrikam.example"),
            new AllEmployeeImportRecord("Name476", null, "Given476", "user476@fabrikam.example"),
            new AllEmployeeImportRecord("Name477", null, "Given477", "user477@fabrikam.example"),
            new AllEmployeeImportRecord("Name478", null, "Given478", "user478@fabrikam.example"),
            new AllEmployeeImportRecord("Name479", null, "Given479", "user479@fabrikam.example"),
            new AllEmployeeImportRecord("Name480", null, "Given480", "user480@fabrikam.example"),
            new AllEmployeeImportRecord("Name481", null, "Given481", "user481@fabrikam.example"),
            new AllEmployeeImportRecord("Name482", null, "Given482", "user482@fabrikam.example"),
            new AllEmployeeImportRecord("Name483", null, "Given483", "user483@fabrikam.example"),
            new AllEmployeeImportRecord("Name484", null, "Given484", "user484@fabrikam.example"),
            new AllEmployeeImportRecord("Name485", null, "Given485", "user485@fabrikam.example"),
            new AllEmployeeImportRecord("Name486", null, "Given486", "user486@fabrikam.example"),
            new AllEmployeeImportRecord("Name487", null, "Given487", "user487@fabrikam.example"),
            new AllEmployeeImportRecord("Name488", null, "Given488", "user488@fabrikam.example"),
            new AllEmployeeImportRecord("Name489", null, "Given489", "user489@fabrikam.example"),
            new AllEmployeeImportRecord("Name490", null, "Given490", "user490@fabrikam.example"),
            new AllEmployeeImportRecord("Name491", null, "Given491", "user491@fabrikam.example"),
            new AllEmployeeImportRecord("Name492", null, "Given492", "user492@fabrikam.example"),
            new AllEmployeeImportRecord("Name493", null, "Given493", "user493@fabrikam.example"),
            new AllEmployeeImportRecord("Name494", null, "Given494", "user494@fabrikam.example"),
            new AllEmployeeImportRecord("Name495", null, "Given495", "user495@fabrikam.example"),
            new AllEmployeeImportRecord("Name496", null, "Given496", "user496@fabrikam.example"),
            new AllEmployeeImportRecord("Name497", null, "Given497", "user497@fabrikam.example"),
            new AllEmployeeImportRecord("Name498", null, "Given498", "user498@fabrikam.example"),
            new AllEmployeeImportRecord("Name499", null, "Given499", "user499@fabrikam.example"),
            new AllEmployeeImportRecord("Name500", null, "Given500", "user500@fabrikam.example"),
            new AllEmployeeImportRecord("Name501", null, "Given501", "user501@fabrikam.example"),
            new AllEmployeeImportRecord("Name502", null, "Given502", "user502@fabrikam.example"),
            new AllEmployeeImportRecord("Name503", null, "Given503", "user503@fabrikam.example"),
            new AllEmployeeImportRecord("Name504", null, "Given504", "user504@fabrikam.example"),
            new AllEmployeeImportRecord("Name505", null, "Given505", "user505@fabrikam.example"),
            new AllEmployeeImportRecord("Name506", null, "Given506", "user506@fabrikam.example"),
            new AllEmployeeImportRecord("Name507", null, "Given507", "user507@fabrikam.example"),
            new AllEmployeeImportRecord("Name508", null, "Given508", "user508@fabrikam.example"),
            new AllEmployeeImportRecord("Name509", null, "Given509", "user509@fabrikam.example"),
            new AllEmployeeImportRecord("Name510", null, "Given510", "user510@fabrikam.example"),
            new AllEmployeeImportRecord("Name511", null, "Given511", "user511@fabrikam.example"),
            new AllEmployeeImportRecord("Name512", null, "Given512", "user512@fabrikam.example"),
            new AllEmployeeImportRecord("Name513", null, "Given513", "user513@fabrikam.example"),
            new AllEmployeeImportRecord("Name514", null, "Given514", "user514@fabrikam.example"),
            new AllEmployeeImportRecord("Name515", null, "Given515", "user515@fabrikam.example"),
            new AllEmployeeImportRecord("Name516", null, "Given516", "user516@fabrikam.example"),
            new AllEmployeeImportRecord("Name517", null, "Given517", "user517@fabrikam.example"),
            new AllEmployeeImportRecord("Name518", null, "Given518", "user518@fabrikam.example"),
            new AllEmployeeImportRecord("Name519", null, "Given519", "user519@fabrikam.example"),
            new AllEmployeeImportRecord("Name520", null, "Given520", "user520@fabrikam.example"),
            new AllEmployeeImportRecord("Name521", null, "Given521", "user521@fabrikam.example"),
            new AllEmployeeImportRecord("Name522", null, "Given522", "user522@fabrikam.example"),
            new AllEmployeeImportRecord("Name523", null, "Given523", "user523@fabrikam.example"),
            new AllEmployeeImportRecord("Name524", null, "Given524", "user524@fabrikam.example"),
            new AllEmployeeImportRecord("Name525", null, "Given525", "user525@fabrikam.example"),
            new AllEmployeeImportRecord("Name526", null, "Given526", "user526@fabrikam.example"),
            new AllEmployeeImportRecord("Name527", null, "Given527", "user527@fabrikam.example"),
            new AllEmployeeImportRecord("Name528", null, "Given528", "user528@fabrikam.example"),
            new AllEmployeeImportRecord("Name529", null, "Given529", "user529@fabrikam.example"),
            new AllEmployeeImportRecord("Name530", null, "Given530", "user530@fabrikam.example"),
            new AllEmployeeImportRecord("Name531", null, "Given531", "user531@fabrikam.example"),
            new AllEmployeeImportRecord("Name532", null, "Given532", "user532@fabrikam.example"),
            new AllEmployeeImportRecord("Name533", null, "Given533", "user533@fabrikam.example"),
            new AllEmployeeImportRecord("Name534", null, "Given534", "user534@fabrikam.example"),
            new AllEmployeeImportRecord("Name535", null, "Given535", "user535@fabrikam.example"),
            new AllEmployeeImportRecord("Name536", null, "Given536", "user536@fabrikam.example"),
            new AllEmployeeImportRecord("Name537", null, "Given537", "user537@fabrikam.example"),
            new AllEmployeeImportRecord("Name538", null, "Given538", "user538@fabrikam.example"),
            new AllEmployeeImportRecord("Name539", null, "Given539", "user539@tailspin.example"),
            new AllEmployeeImportRecord("Name540", null, "Given540", "user540@tailspin.example"),
            new AllEmployeeImportRecord("Name541", null, "Given541", "user541@tailspin.example"),
            new AllEmployeeImportRecord("Name542", null, "Given542", "user542@tailspin.example"),
            new AllEmployeeImportRecord("Name543", null, "Given543", "user543@fabrikam.example"),
            new AllEmployeeImportRecord("Name544", null, "Given544", "user544@fabrikam.example"),
            new AllEmployeeImportRecord("Name545", "Middle545", "Given545", "user545@fabrikam.example"),
            new AllEmployeeImportRecord("Name546", null, "Given546", "user546@fabrikam.example"),
            new AllEmployeeImportRecord("Name547", null, "Given547", "user547@fabrikam.example"),
            new AllEmployeeImportRecord("Name548", null, "Given548", "user548@fabrikam.example"),
            new AllEmployeeImportRecord("Name549", null, "Given549", "user549@fabrikam.example"),
            new AllEmployeeImportRecord("Name550", null, "Given550", "user550@fabrikam.example"),
            new AllEmployeeImportRecord("Name551", null, "Given551", "user551@fabrikam.example"),
            new AllEmployeeImportRecord("Name552", null, "Given552", "user552@fabrikam.example"),
            new AllEmployeeImportRecord("Name553", "Middle553", "Given553", "user553@fabrikam.example"),
            new AllEmployeeImportRecord("Name554", "Middle554", "Given554", "user554@fabrikam.example"),
            new AllEmployeeImportRecord("Name555", "Middle555", "Given555", "user555@fabrikam.example"),
            new AllEmployeeImportRecord("Name556", null, "Given556", "user556@fabrikam.example"),
            new AllEmployeeImportRecord("Name557", null, "Given557", "user557@fabrikam.example"),
            new AllEmployeeImportRecord("Name558", null, "Given558", "user558@fabrikam.example"),
            new AllEmployeeImportRecord("Name559", null, "Given559", "user559@fabrikam.example"),
            new AllEmployeeImportRecord("Name560", null, "Given560", "user560@fabrikam.example")
        };

        /// <summary>
        /// A constant identifier reported through IUpdateScript. It is a literal, so every instance
        /// and every call returns the same string, whatever the record list contains.
        /// </summary>
        public string UpdateID => "13fc358d-b667-4757-bfba-84b2e5e3301e";
        /// <summary>
        /// Fixed text reported through IUpdateScript next to UpdateID. Nothing in Run reads it.
        /// </summary>
        public string Description => "Seed data for Employees";
        /// <summary>
        /// Builds a new DateTime from fixed year, month and day values on each read, so the value
        /// never changes between calls or instances.
        /// </summary>
        public DateTime CreatedDate => new DateTime(2026, 09, 24);
        /// <summary>
        /// Returns the PostLogin member of IUpdateScriptType through the interface. Run's own logic
        /// does not branch on it.
        /// </summary>
        public IUpdateScriptType ScriptType => IUpdateScriptType.PostLogin;

        /// <summary>
        /// Entry point of the script. The steps run in a fixed order: the country, the user
        /// manager, the default role, the Benutzer role, the company and its settings link, then
        /// one AddUser call per record. The object space passed in serves every lookup, creation
        /// and commit, and databaseVersion is not read. The result is the literal Success when the
        /// whole try block completes. Otherwise it is the message of the first exception thrown
        /// anywhere in these steps.
        /// </summary>
        public string Run(IObjectSpace space, Version databaseVersion)
        {
            // A single try covers every step. A failure at any point, including inside AddUser for
            // a later record, skips all remaining steps and the rest of the loop. This method does
            // not roll back anything committed before the failure.
            try
            {
                // Loads every Country and filters them in memory. Each name is lower-cased and
                // trimmed, then compared with the lower-cased literal, so a stored name such as "
                // DEUTSCHLAND " matches. A Country whose Name is null makes ToLower throw a
                // NullReferenceException inside the lambda, and Run then returns that exception's
                // message.
                Country country = space.GetObjects<Country>().FirstOrDefault(c => c.Name.ToLower().Trim() == "Deutschland".ToLower().Trim());
                // A new country is created only when no stored name matches. Otherwise the found
                // object is reused as the company's country below.
                if (country == null)
                {
                    // Created in the same object space that later holds the company, so the
                    // company.Country assignment refers to an object this space already tracks.
                    country = space.CreateObject<Country>();
                    // Stored with exactly this spelling, which the trimmed, case-insensitive
                    // lookup above finds on the next run.
                    country.Name = "Deutschland";
                    // Committed at once, so the country is saved even when the company already
                    // exists and is never linked to it here. A later failure in Run does not
                    // remove it.
                    space.CommitChanges();
                }

                // Resolved before the loop. AddUser reads this field on every call, so it must be
                // set before the first AddUser call.
                userManager = space.ServiceProvider.GetRequiredService<UserManager>();

                // Matches by trimmed, lower-cased name, so Default, DEFAULT and " default " all
                // match. The role is only looked up, never created. Whatever this returns is added
                // to every new user in AddUser.
                defaultRole = space.FirstOrDefault<PermissionPolicyRole>(r => r.Name.ToLower().Trim() == "default");
                // Returns the existing Benutzer role or a newly built one. CreateBenutzerRole
                // commits on both paths, so the role is stored before any user refers to it in
                // AddUser.
                userRole = CreateBenutzerRole(space);
                // Uses the same in-memory, trimmed, case-insensitive match as the country lookup,
                // here on Company names against the literal company name. The result is handed to
                // every AddUser call. A Company with a null Name throws here in the same way as a
                // null country name does.
                Company company = space.GetObjects<Company>().FirstOrDefault(c => c.Name.ToLower().Trim() == "Fabrikam GmbH".ToLower().Trim());
                // The company and its settings link are set up together, and only when no matching
                // company exists. An existing company is used as it is, with no address change and
                // no settings change.
                if (company == null)
                {
                    // Filled below with fixed address and contact values and linked to the country
                    // found or created above.
                    company = space.CreateObject<Company>();
                    company.Name = "Fabrikam GmbH";
                    company.Address = "Beispielweg 1";
                    company.PostalCode = "12345";
                    company.City = "Musterstadt";
                    // Links the company to the Country from the first step. This is the only place
                    // where Run uses that country object after creating or finding it.
                    company.Country = country;
                    company.Email = "info@fabrikam.example";
                    // This first commit saves the company before GetInstance is called, so the
                    // settings object is pointed at a company that is already stored.
                    space.CommitChanges();

                    // GetInstance receives the same object space, so the settings object and the
                    // company share one space, and the commit below saves the assignment.
                    var settings = IXVENIA_Settings.GetInstance(space);
                    // Points the settings' Company at the new company. This runs only on the path
                    // where the company did not exist yet, so a rerun never overwrites a Company
                    // already set in the settings.
                    settings.Company = company;

                    // A second commit saves only the settings change, since the company was
                    // committed just above.
                    space.CommitChanges();
                }

                // Records are processed in list order, with one AddUser call each. AddUser commits
                // after each user it creates. If record N fails, the users for records before N
                // stay saved, and records after N are handled only when the script runs again.
                foreach (AllEmployeeImportRecord record in Employees)
                {
                    // The same company object is passed for every record, whether it was found or
                    // created above, so every new user in one run gets the same Company and City.
                    AddUser(space, company, record);
                }

                // Returned only when every step and every AddUser call finished without an
                // exception. Records skipped for a blank e-mail or an existing user still count as
                // success, so this value does not say how many users were created.
                return "Success";
            }
            catch (Exception ex)
            {
                // The exception is reduced to its message, and its type and stack trace are not
                // passed on. The caller gets a string on both paths and can tell failure from
                // success only by comparing the result with Success.
                return ex.Message;
            }
        }

        /// <summary>
        /// Finds the role named Benutzer, or builds it as a non-administrative role. The new role
        /// denies Read and Navigate on every persistent, visible type, except the types the Default
        /// role holds type permissions for and seven fixed framework types. An existing role is
        /// returned with no permission changes. The object space is committed on both paths before
        /// the role is returned.
        /// </summary>
        private PermissionPolicyRole CreateBenutzerRole(IObjectSpace space)
        {
            // An exact, case-sensitive name comparison, unlike the trimmed lower-case match Run
            // uses for the default role. A stored name of " Benutzer" or benutzer would not be
            // found, and a second role would be built.
            var role = space.FirstOrDefault<PermissionPolicyRole>(r => r.Name == "Benutzer");
            // Permissions are computed only when the role is created. If the role already exists,
            // its permissions stay as stored, even when the types checked below have changed since
            // then.
            if (role == null)
            {
                role = space.CreateObject<PermissionPolicyRole>();
                // Must match the literal in the lookup above, or each run would miss the role and
                // create another one.
                role.Name = "Benutzer";
                // Non-administrative, so what users with this role may see comes from the type
                // permissions added below together with any other roles they hold.
                role.IsAdministrative = false;

                // The Default role is used only as a template here: the target types of its type
                // permissions become the allowed set. It is matched by exact name, and no
                // permissions are read from the role found in Run.
                var accessAllTemplate = space.FirstOrDefault<PermissionPolicyRole>(role => role.Name == "Default");
                // Collects the distinct TargetType of each template type permission and skips
                // entries without a target type. The null-conditional chain yields null when no
                // template role exists or its TypePermissions is null. Example: template
                // permissions for types A, A and B give the set {A, B}.
                var permissions = accessAllTemplate?.TypePermissions?
                    .Where(tp => tp.TargetType != null)
                    .Select(tp => tp.TargetType)
                    .ToHashSet();
                // Falls back to an empty set when the template gave nothing, so the fixed types
                // below are still added and the deny loop can run.
                permissions ??= new HashSet<Type>();
                // Role and user types are exempted from the deny loop whether or not the template
                // lists them. HashSet.Add ignores a type already in the set, so overlap with the
                // template does no harm.
                permissions.Add(typeof(PermissionPolicyRole));
                permissions.Add(typeof(PermissionPolicyUser));
                // This application's ApplicationUser type is exempted alongside the two framework
                // user types.
                permissions.Add(typeof(ApplicationUser));
                // The two model difference types are exempted as well.
                permissions.Add(typeof(ModelDifference));
                permissions.Add(typeof(ModelDifferenceAspect));
                // The two audit types complete the fixed list: seven types in all, added on top of
                // whatever the template supplied.
                permissions.Add(typeof(AuditDataItemPersistent));
                permissions.Add(typeof(AuditedObjectWeakReference));

                // Walks every persistent type in XafTypesInfo.Instance and keeps those whose info
                // reports IsPersistent and IsVisible and that have a non-null Type. Types failing
                // these checks get no deny entry from this loop. The set comes from the type info
                // loaded when the role is first created, so the denies reflect that model.
                foreach (var entityType in XafTypesInfo.Instance.PersistentTypes
                    .Where(info => info.IsPersistent && info.IsVisible && info.Type != null)
                    .Select(info => info.Type))
                {
                    // Each type outside the allowed set gets deny entries. Types inside the set
                    // get no permission entry from this method at all, so their access depends on
                    // the other roles a user holds.
                    if (!permissions.Contains(entityType))
                    {
                        // Adds a Read deny for entityType through the helper, with null as the
                        // last argument. Read and Navigate are written by two separate calls, one
                        // operation per call.
                        PermissionSettingHelper.AddTypePermissionsRecursively(role, entityType, SecurityOperations.Read, SecurityPermissionState.Deny, null);
                        // Denies Navigate with the same arguments as the Read call above, so a
                        // denied type can be neither read nor navigated to through this role.
                        PermissionSettingHelper.AddTypePermissionsRecursively(role, entityType, SecurityOperations.Navigate, SecurityPermissionState.Deny, null);
                    }
                }
            }
            // Runs on both paths. When the role already existed there may be nothing new to save,
            // but any other pending change in the object space is committed here as well.
            space.CommitChanges();
            // Run stores the result in userRole, and AddUser adds it to each new user.
            return role;
        }

        /// <summary>
        /// Creates one Employee login for a record unless its e-mail is blank or an Employee
        /// already has that e-mail as Email or as user name. It depends on userManager, defaultRole
        /// and userRole having been set by Run. It commits after each created user, so every user
        /// is saved on its own.
        /// </summary>
        private void AddUser(IObjectSpace space, Company company, AllEmployeeImportRecord newUser)
        {
            // A null, empty or whitespace-only e-mail means no account: the record is skipped with
            // nothing logged and nothing returned, and Run still reports success.
            if (string.IsNullOrWhiteSpace(newUser.Email))
            {
                // Returns before any lookup, so a blank e-mail never reaches the user manager.
                return;
            }

            // Trims the e-mail and lower-cases it with the invariant culture, so both lookups, the
            // user name and the stored Email all use the same key. Example: " AbC " becomes "abc".
            // Culture-specific casing rules do not change the result.
            var normalizedEmail = newUser.Email.Trim().ToLowerInvariant();

            // Looks up an Employee whose Email equals the normalized value. The value is passed as
            // a parameter of the parsed criteria, not spliced into the criteria text. Only
            // equality with the normalized form is tested.
            var emailUser = space.FindObject<Employee>(DevExpress.Data.Filtering.CriteriaOperator.Parse("Email = ?", normalizedEmail));

            // A second lookup, by user name, goes through the UserManager. Both lookups must miss
            // before a user is created, so an Employee matching on either Email or user name
            // blocks creation for this record.
            var existingUser = userManager.FindUserByName<Employee>(space, normalizedEmail);
            // Existing users are neither updated nor given roles here. A rerun only adds employees
            // that match on neither key.
            if (existingUser == null && emailUser == null)
            {
                // CreateUser receives the normalized e-mail as user name, a password from
                // PasswordPolicyService.GenerateSecurePassword, and a callback that fills in the
                // new Employee. This code does not store, log or return the generated password.
                userManager.CreateUser<Employee>(space, normalizedEmail, PasswordPolicyService.GenerateSecurePassword(), user =>
                {
                    // Every user created in one run gets the company that Run passed in.
                    user.Company = company;
                    // Set again inside the callback to the same normalized value that CreateUser
                    // already received as the user name, so both match the lookups above.
                    user.UserName = normalizedEmail;
                    // Names are copied from the record as given, without trimming or changing
                    // case. Of each record, only FirstName, LastName and Email are read in this
                    // method.
                    user.FirstName = newUser.FirstName;
                    user.LastName = newUser.LastName;
                    // The stored Email is the normalized form, which is the exact form the Email
                    // lookup above searches for on the next run.
                    user.Email = normalizedEmail;
                    // The city comes from the company, not from the record, so every user in a run
                    // gets the same city.
                    user.City = company.City;
                    // Accounts are active as soon as they are saved.
                    user.IsActive = true;
                    // Forces a password change at the first logon; the generated password above is
                    // not passed on by this code.
                    user.ChangePasswordOnFirstLogon = true;
                    // Both roles from Run are added: defaultRole, found by name, and userRole,
                    // from CreateBenutzerRole.
                    user.Roles.Add(defaultRole);
                    user.Roles.Add(userRole);
                });

                // Commits each user as soon as it is created. With all 560 records new, this runs
                // up to 560 commits in one run, and a failure on a later record leaves the users
                // already committed saved.
                space.CommitChanges();
            }
        }
    }
}
