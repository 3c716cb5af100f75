/*
 * Runs the main window of an editor for game data files grouped into projects. The constructor
 * loads tag definitions from main.xml into AppGlobals.AppSettings and reads project paths from
 * projects.txt. It then builds the project tree and loads plugins from the Plugins folder. A
 * project is held in lProjects as nested ArrayLists of entries, and each lfTreeViewItem's TagDesc
 * points at the same list or entry, so tree commands edit the project data and SaveProject writes
 * it back. Opening a file creates a TextEditor tab whose Tag holds its own folding strategy, and
 * the tag definitions drive completion, folding and the frame combo boxes. curProject is set from
 * the tree selection and picks the project that most menu and tree commands act on.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;
using Microsoft.Win32;
using System.Xml;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;
using ICSharpCode.AvalonEdit.Folding;
using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.CodeCompletion;
using System.IO;
using System.Xml.Serialization;
using AvalonDock;
using Wpf.Controls;
using System.Windows.Threading;
using Borgstrup.EditableTextBlock;
using myTreeView;
using System.Reflection;
using System.Diagnostics;
using System.Collections;
using System.Windows.Controls.Primitives;
using lf2dat;
using System.ComponentModel.Composition.Primitives;
namespace LFStudio
{
    /// <summary>
    /// Класс основного окна программы.
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// MEF fills this array when LoadPluginsToMenu calls ComposeParts on the window, and each
        /// element becomes one entry in the plugins menu.
        /// </summary>
        [ImportMany(typeof(IPlugin))]
        public IPlugin[] Plugins { get; set;}
        /// <summary>
        /// Catalog and Container are replaced on every call of LoadPluginsToMenu, so a reload
        /// composes the contents of the Plugins folder anew instead of adding to an old container.
        /// </summary>
        public AggregateCatalog Catalog;
        public CompositionContainer Container;
        // Инициализируем приложение
        Host AppLFStudio = new Host();

        //Список имен команд, после выполнения которых идет тело блока и требуется сворачивание для данного блока.
        public List<string> subtagsinit = new List<string>();
        //Список имен команд закрывающих блоки описанные выше.
        public List<string> subtagsclose = new List<string>();

        /// <summary>
        /// Holds the four context menus cmProjects, cmProject, cmFolder and cmFile. The constructor
        /// wires handlers to their items by position, so reordering items inside it changes which
        /// handler each item runs.
        /// </summary>
        public ContextMenuCollections cmc = new ContextMenuCollections();
        // Список всех проектов.
        public List<cProject> lProjects = new List<cProject>();

        public List<FileStream> lFileStreams = new List<FileStream>();

        // Номер текущего проекта.
        public int curProject = 1;
        
        // Интерфейс к проектам.
        public lfTreeViewItem tviProjects = new lfTreeViewItem("Projects") { HeaderText = "Projects" };

        // Класс поиска и замены.
        wFind wf = new wFind();
        /// <summary>
        /// Each editor gets its own strategy and manager through its Tag and foldingManager, so
        /// these fields matter only during OpenFile and inside te_TextChanged's sender.
        /// </summary>
        private Lf2FoldingStrategy foldingStrategy;
        public FoldingManager foldingManager;
        public bool isProject = false;
        public lfTreeViewItem CurrentTreeviewItem;
        /// <summary>
        /// These three fields carry one drag-and-drop gesture across MouseDown, MouseMove, DragOver
        /// and Drop: the press position, the item being dragged, and the item the Drop handler
        /// accepted as target.
        /// </summary>
        private Point _lastMouseDown;
        private lfTreeViewItem draggedItem;
        private lfTreeViewItem _target;
        // Путь к папке приложения.
        public string folderpath;
        /// <summary>
        /// At most one completion window is open at a time: NeedShowCompletionWindow refuses while
        /// this is non-null, and the window's Closed handler resets it.
        /// </summary>
        private CompletionWindow completionWindow;

        public MainWindow()
        {
            // The steps run in order inside one try block. If main.xml or projects.txt is missing
            // or unreadable, the exception is shown in wException and every later step, including
            // project and plugin loading, is skipped.
            try
            {
                InitializeComponent();

                // Путь к папке приложения.
                folderpath = AppDomain.CurrentDomain.BaseDirectory;

                // The Host object is passed to each plugin's SilentExecute, so its grid and status
                // bar are set here, before plugins load at the end of the constructor.
                AppLFStudio.AppGrid = MainGrid;
                AppLFStudio.statusbar = statusbar;
                // Добавляем событие для treeView на нажатие клавиши.
                tvExplorer.KeyDown += new KeyEventHandler(tvExplorer_KeyDown);
                // Нужно для того чтобы отображать для этого treeView другие вложенные использовать другие темплейты.
                tvExplorer.Items.Add(tviProjects);
                
                // Добавляем события "Создать проект", "Добавить проект".
                ((cmc.cmProjects.Items[0]) as MenuItem).Click += new RoutedEventHandler(cnp_Click);
                ((cmc.cmProjects.Items[1]) as MenuItem).Click += new RoutedEventHandler(aep_Click);
                // Добавляем менюшку на нажатие правой кнопки мыши на item projects в treeView.
                tviProjects.ContextMenu = cmc.cmProjects;
                // Делаем название item не редактируемым.
                tviProjects.textBlock.IsEditable = false;
                // Очень важный момент: это чтобы по умолчанию секции были развернуты.
                tviProjects.IsExpanded = true;
                // Данные для item(ов).
                tviProjects.Tag = new TagDesc(-1, "",null);
                
                //Нужно для того чтобы вызвать свое событие правой кнопки мыши над treeView.
                tvExplorer.MouseRightButtonUp += new MouseButtonEventHandler(myHandler);
                // Нужно для того чтобы открывать файлы двойным нажатием в treeView.
                tvExplorer.MouseDoubleClick += new MouseButtonEventHandler(tvExplorer_MouseDoubleClick);

                // Добавляем событие открытия файла в контекстное меню для файла.
                ((cmc.cmFile.Items[0]) as MenuItem).Click += new RoutedEventHandler(df_Click);
                // Добавляем событие добавления нового файла в контекстное меню для проекта.
                (((cmc.cmProject.Items[1]) as MenuItem).Items[0] as MenuItem).Click += new RoutedEventHandler(andf_Click);
                // Добавляем событие добавления существующего файла в контекстное меню для проекта.
                (((cmc.cmProject.Items[1]) as MenuItem).Items[1] as MenuItem).Click += new RoutedEventHandler(aedf_Click);
                // Добавляем событие добавления новой папки в контекстное меню для проекта.
                (((cmc.cmProject.Items[1]) as MenuItem).Items[2] as MenuItem).Click += new RoutedEventHandler(anf_Click);
                // Добавляем событие добавления нового файла в контекстное меню для папки.
                (((cmc.cmFolder.Items[0]) as MenuItem).Items[0] as MenuItem).Click += new RoutedEventHandler(andf_Click);
                // Добавляем событие добавления существующего файла в контекстное меню для папки.
                (((cmc.cmFolder.Items[0]) as MenuItem).Items[1] as MenuItem).Click += new RoutedEventHandler(aedf_Click);
                // Добавляем событие добавления новой папки в контекстное меню для папки.
                (((cmc.cmFolder.Items[0]) as MenuItem).Items[2] as MenuItem).Click += new RoutedEventHandler(anf_Click);
                // Добавляем событие запуска exe file из контекстного меню проекта.
                (cmc.cmProject.Items[0] as MenuItem).Click += new RoutedEventHandler(rungame_Click);
                // Добавляем событие удаления проекта из контекстного меню проекта.
                (cmc.cmProject.Items[2] as MenuItem).Click += new RoutedEventHandler(delproject_Click);
                // Добавляем событие дефолтного нажатия на проекте контекстного меню проекта.
                (cmc.cmProject.Items[3] as MenuItem).Click += new RoutedEventHandler(pp_Click);
                // Нужно для того чтобы менять видимость пунктов меню при скрытии и показе панели проектов.
                dc.StateChanged += new RoutedEventHandler(dc_StateChanged);
                
                // Добавляем событие для открытия файла в контекстное меню для файла.
                (cmc.cmFile.Items[0] as MenuItem).Click += new RoutedEventHandler(openfile_Click);
                // Добавляем событие удаления файла из контекстного меню файла.
                (cmc.cmFile.Items[1] as MenuItem).Click += new RoutedEventHandler(delfile_Click);
                // Добавляем событие удаления папки из контекстного меню папки.
                (cmc.cmFolder.Items[1] as MenuItem).Click += new RoutedEventHandler(delfolder_Click);

                // Загружаем описание команд для автодополнения и сворачивания.
                XmlSerializer serializer = new XmlSerializer(typeof(SettingsStore),new Type[] { typeof(SettingsStore.Frame), typeof(SettingsStore.FrameDesc) });
                // BaseDirectory ends with a directory separator, so plain concatenation names
                // main.xml in the program's own folder.
                FileStream dfs = new FileStream(folderpath + "main.xml", FileMode.Open);
                
                // AppGlobals.AppSettings drives completion, folding and the frame combo boxes, so it has to
                // be set before any file is opened.
                AppGlobals.AppSettings = (SettingsStore)serializer.Deserialize(dfs);
                
                dfs.Close();

                // Both double loops walk the same frames and subframes in the same order, so
                // subtagsinit[n] and subtagsclose[n] belong to the same subframe. GetWordsList
                // relies on this pairing when it tests both lists with one index. Example: frames
                // A with subframes s1 and s2, and B with s3, give init tags [s1, s2, s3] and close
                // tags [c1, c2, c3] in matching positions.
                int i, j;
                // Заполняем списки.
                for (i = 0; i < AppGlobals.AppSettings.Frames.Count; i++)
                {
                    for (j = 0; j < (AppGlobals.AppSettings.Frames[i].subframes.Count); j++)
                    {
                        subtagsinit.Add(AppGlobals.AppSettings.Frames[i].subframes[j].init_tag);
                    }
                }
                int k, l;
                for (k = 0; k < AppGlobals.AppSettings.Frames.Count; k++)
                {
                    for (l = 0; l < (AppGlobals.AppSettings.Frames[k].subframes.Count); l++)
                    {
                        subtagsclose.Add(AppGlobals.AppSettings.Frames[k].subframes[l].close_tag);
                    }
                }

                // Запускаем чтение всех проектов из соответствующего файла.
                
                StreamReader sr = new StreamReader(folderpath + "projects.txt", System.Text.Encoding.UTF8);
                // Each line of projects.txt is one project file path, written by
                // SaveToProjectsTXT. LoadProject catches and shows its own errors, so one bad path
                // does not stop the remaining lines from loading.
                string line;
                
                while ((line = sr.ReadLine()) != null)
                {
                    LoadProject(line); // Загружаем очередной проект.
                }
                
                sr.Close();
                
                // Заполняем sbRungame.
                FillsbRunGame();
                // The first two plugin menu entries are this reload item and a separator, and
                // rl_Click keeps exactly these two when it rebuilds the list.
                MenuItem miReload = new MenuItem() { Header = "Reload list"};
                miReload.Click += new RoutedEventHandler(rl_Click);
                miPlugins.Items.Add(miReload);
                miPlugins.Items.Add(new Separator());
                LoadPluginsToMenu();
            }
            catch (Exception e)
            {
                new wException(e).ShowDialog();
            }
        }
        private void rl_Click(object sender, RoutedEventArgs e)
        {
            // Removes every plugin entry from the end of the menu and loads them again. k is the
            // number of items after the fixed two. For example, 5 items give k = 3, and three
            // removals from the end leave the reload item and the separator.
            try
            {
                int k = miPlugins.Items.Count - 1 - 1;
                for (int i = 0; i < k; ++i)
                {
                    miPlugins.Items.Remove(miPlugins.Items[miPlugins.Items.Count - 1]);
                }
                LoadPluginsToMenu();
            }
            catch (Exception ex)
            {
                new wException(ex).ShowDialog();
            }
        }
        private void LoadPluginsToMenu()
        {
            // Builds a directory catalog over the folder named Plugins and composes this window,
            // so MEF assigns the Plugins property. Each plugin runs SilentExecute with the host
            // once at load time, and NormalExecute when its menu item is clicked. The plugin
            // object travels in the menu item's Tag.
            Catalog = new AggregateCatalog();
            Catalog.Catalogs.Add(new DirectoryCatalog(@"Plugins"));
            Container = new CompositionContainer(Catalog);
            Container.ComposeParts(this);
            MenuItem mi;
            foreach (IPlugin plugin in Plugins)
            {
                mi = new MenuItem();
                mi.Header = plugin.Name;
                mi.Tag = plugin;
                plugin.SilentExecute(AppLFStudio);
                mi.Click += new RoutedEventHandler(mi_Click);
                miPlugins.Items.Add(mi);
            }
        }
        private void mi_Click(object sender, RoutedEventArgs e)
        {
            ((sender as MenuItem).Tag as IPlugin).NormalExecute();
        }
        // Загружаем состояние приложения
        private void DockManager_Loaded(object sender, RoutedEventArgs e)
        {
            // Restoring is skipped on the first run, before Window_Closing has ever written a
            // layout file.
            if (File.Exists(folderpath + "layout.xml"))
            {
                DockManager.RestoreLayout(folderpath + "layout.xml");
            }
        }

        // Сохраняем состояние приложения
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The layout is written on every close and read back by DockManager_Loaded on the next
            // start.
            DockManager.SaveLayout(folderpath + "layout.xml");
        }
        private void FillsbRunGame()
        {
            // Очищаем sbRunGame.
            int s = sbRunGame.Items.Count;
            // The items are removed at index 0 as many times as there were items at the start,
            // because each removal shifts the rest down. Item k of the rebuilt menu then belongs
            // to project k. This is called after every change to the project list or to a
            // project's root name, since the headers come from root paths.
            for (int i = 0; i < s; i++)
            {
                sbRunGame.Items.Remove(sbRunGame.Items[0]);
            }
            // Заполняем заново.
            for (int k = 0; k < lProjects.Count; k++)
            {
                // The header is the path of the project root entry, which is files[0][0]. The Tag
                // carries the project whose exe sbRunGame_Click launches, so entry k is project k.
                sbRunGame.Items.Add(new MenuItem() { Header = (((lProjects[k].files[0]) as System.Collections.ArrayList)[0] as cProject.EntityDesc).path, Tag = lProjects[k] });
                ((sbRunGame.Items[sbRunGame.Items.Count - 1]) as MenuItem).Click += new RoutedEventHandler(sbRunGameItem_Click);
            }
        }
        /// <summary>
        /// Holds the project the run button launches. It stays null until a menu item is picked or
        /// the first click defaults it to the first entry.
        /// </summary>
        cProject sbRungameproject = null;
        private void sbRunGameItem_Click(object sender, RoutedEventArgs e)
        {
            // The caption shows the 1-based position of the chosen item, so picking the third
            // entry gives Run game(3).
            sbRungameproject = (sender as MenuItem).Tag as cProject;
            (((sbRunGame.Content as StackPanel).Children[1]) as TextBlock).Text = "Run game(" + (sbRunGame.Items.IndexOf(sender) + 1).ToString() + ")";
        }
        private void sbRunGame_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Does nothing while no project exists. If the chosen project's exe is missing,
                // the project properties dialog is shown modally before launch. The process starts
                // with the exe's own folder as working directory, while rungame_Click uses the
                // project folder instead.
                if (sbRunGame.Items.Count == 0)
                {
                    return;
                }
                else if(sbRungameproject == null)
                {
                    sbRungameproject = (sbRunGame.Items[0] as MenuItem).Tag as cProject;
                    (((sbRunGame.Content as StackPanel).Children[1]) as TextBlock).Text = "Run game(1)";
                }
                wProject wp;
                if (!File.Exists(sbRungameproject.path_to_exe))
                {
                    wp = new wProject(sbRungameproject);
                    wp.ShowDialog();
                }
                // The exe is read from the project at the click, so the path entered in the
                // properties dialog is the one launched.
                string pathtoexe = sbRungameproject.path_to_exe;
                System.Diagnostics.ProcessStartInfo info = new System.Diagnostics.ProcessStartInfo();
                info.FileName = pathtoexe;
                info.WorkingDirectory = System.IO.Path.GetDirectoryName(pathtoexe);
                System.Diagnostics.Process.Start(info);
            }
            catch (Exception ex)
            {
                new wException(ex).ShowDialog();
            }
        }

        private bool LineConsist(string[] ls, string obj)
        {
            // Tests whether obj, with trailing whitespace removed, equals one of the tokens in ls
            // exactly, so only whole words match. For tokens ["<frame>", "1", "walking"], "<frame>
            // " matches but "<fra" does not. Empty tokens from repeated spaces are skipped, so an
            // empty obj never matches, and an empty close tag in the settings therefore never
            // fires in the callers.
            obj = obj.TrimEnd();
            bool result = false;
            for (int i = 0; i < ls.Length; i++)
            {
                if (ls[i] != "")
                {
                    if (ls[i] == obj)
                    {
                        result = true;
                    }
                }
            }
            return result;
        }

        protected void te_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl+Space opens completion without consulting NeedShowCompletionWindow, and marking
            // the event handled keeps the space out of the text.
            if (e.Key == Key.Space && Keyboard.Modifiers == ModifierKeys.Control)
            {
                e.Handled = true;
                ShowCompleteionWindow((sender as TextEditor).TextArea);
            }
            else if (e.Key == Key.F && Keyboard.Modifiers == ModifierKeys.Control)
            {
                // The find window works on AppGlobals.MainEditor and AppGlobals.CurOffset, so both must be set before it is
                // shown.
                AppGlobals.MainEditor = (DockManager.ActiveContent as DocumentContent).Content as TextEditor;
                AppGlobals.CurOffset = ((DockManager.ActiveContent as DocumentContent).Content as TextEditor).TextArea.Caret.Offset;
                e.Handled = true;
                // The Find buttons may have shown the window already; ShowDialog would throw then.
                if (wf.IsVisible)
                {
                    wf.Activate();
                }
                else
                {
                    wf.ShowDialog();
                }
            }
        }

        private List<string> StringsFromComboBox(System.Windows.Controls.ComboBox cb)
        {
            // The frame names offered after a content-in-init-tag frame tag come from this combo
            // box, so they are only as current as the last UpdateComboBoxs call.
            List<string> ls = new List<string>(cb.Items.Count);
            for (int i = 0; i < cb.Items.Count; i++)
            {
                ls.Add((string)cb.Items[i]);
            }
            return ls;
        }
        private List<string> BodyToString(List<List<string>> lls, string element = "")
        {
            // Flattens a body, which is a list of word groups, into one list in order, and appends
            // element when it is non-empty. For example, [[a, b], [c]] with element "x" gives [a,
            // b, c, x].
            List<string> ls = new List<string>();
            for (int i = 0; i < lls.Count; i++)
            {
                for (int j = 0; j < lls[i].Count; j++)
                {
                    ls.Add(lls[i][j]);
                }
            }
            if (element != "")
            {
                ls.Add(element);
            }
            return ls;
        }
        private List<string> GetFrameInitTags(string element = "")
        {
            // Lists the opening tag of every frame type. These are offered where a new top-level
            // block may start.
            List<string> ls = new List<string>();
            for (int i = 0; i < AppGlobals.AppSettings.Frames.Count; i++)
            {
                ls.Add(AppGlobals.AppSettings.Frames[i].init_tag);
            }
            if (element != "")
            {
                ls.Add(element);
            }
            return ls;
        }
        private List<string> SubFramesToString(string element = "")
        {
            // Collects the opening tags of the subframes of every frame type, not only those of
            // the enclosing frame, followed by the optional closing tag.
            List<string> ls = new List<string>();
            for (int i = 0; i < AppGlobals.AppSettings.Frames.Count; i++)
            {
                for (int j = 0; j < AppGlobals.AppSettings.Frames[i].subframes.Count; j++)
                {
                    ls.Add(AppGlobals.AppSettings.Frames[i].subframes[j].init_tag);
                }
            }
            if (element != "")
            {
                ls.Add(element);
            }
            return ls;
        }
        protected List<string> GetWordsList(TextArea ta)
        {
            // Chooses completion words from the caret line and the lines above it. If the caret
            // line already holds a frame, subframe or close tag, it offers nothing, or the frame
            // names for a frame whose init line carries content. Otherwise it walks upward until a
            // line with a known tag decides the context. Reaching the top of the document means no
            // block is open, so frame opening tags are offered.
            List<string> complitionFindWords = new List<string>();
            DocumentLine cl = ta.Document.GetLineByOffset(ta.Caret.Offset);
            string cur = ta.Document.GetText(cl.Offset, cl.Length);
            // Frame types are tested in settings order, and the first one whose tag appears on the
            // line decides the result.
            for (int j = 0; j < AppGlobals.AppSettings.Frames.Count; j++)
            {
                if (LineConsist(cur.Split(' '), AppGlobals.AppSettings.Frames[j].init_tag))
                {
                    if (AppGlobals.AppSettings.Frames[j].content_in_init_tag)
                    {
                        return StringsFromComboBox(cbGotoframename);
                    }
                    else
                    {
                        return complitionFindWords;
                    }
                }
                else if (LineConsist(cur.Split(' '), AppGlobals.AppSettings.Frames[j].close_tag))
                {
                    return complitionFindWords;
                }
            }
            // One index serves both lists because the constructor built them in the same order.
            for (int j = 0; j < subtagsinit.Count; j++)
            {
                if (LineConsist(cur.Split(' '), subtagsinit[j]) || LineConsist(cur.Split(' '), subtagsclose[j]))
                {
                    return complitionFindWords;
                }
            }
            // counterDown counts lines walked upward, where 1 means the line right above the caret
            // line. counter is never set, so the loop ends only through one of its returns.
            bool counter = false;
            int counterDown = 0;
            while (!counter)
            {
                counterDown++;
                cl = cl.PreviousLine;
                if (cl == null)
                {
                    complitionFindWords = GetFrameInitTags();
                    return complitionFindWords;
                }
                string prev = ta.Document.GetText(cl.Offset, cl.Length);
                for (int j = 0; j < AppGlobals.AppSettings.Frames.Count; j++)
                {
                    if (LineConsist(prev.Split(' '), AppGlobals.AppSettings.Frames[j].init_tag))
                    {
                        // A frame with no body words offers the subframe openers plus the frame's
                        // closer. With exactly one body group, that group is offered only on the
                        // line directly below the opener (counterDown 1), and further down the
                        // subframes and closer are offered. With more groups, all body words plus
                        // the closer are offered at any depth.
                        if (AppGlobals.AppSettings.Frames[j].body.Count == 0)
                        {
                            complitionFindWords = SubFramesToString(AppGlobals.AppSettings.Frames[j].close_tag);
                        }
                        else if (AppGlobals.AppSettings.Frames[j].body.Count == 1)
                        {
                            if (counterDown > 1)
                            {
                                complitionFindWords = SubFramesToString(AppGlobals.AppSettings.Frames[j].close_tag);
                            }
                            else
                            {
                                complitionFindWords = BodyToString(AppGlobals.AppSettings.Frames[j].body);
                            }
                        }
                        else
                        {
                            complitionFindWords = BodyToString(AppGlobals.AppSettings.Frames[j].body, AppGlobals.AppSettings.Frames[j].close_tag);
                        }
                        return complitionFindWords;
                    }
                    else if (LineConsist(prev.Split(' '), AppGlobals.AppSettings.Frames[j].close_tag))
                    {
                        complitionFindWords = GetFrameInitTags();
                        return complitionFindWords;
                    }
                    // Subframes of frame j are checked on the same line before the next frame
                    // type. A subframe tag found above the caret therefore decides the context
                    // even inside a frame whose opener is further up.
                    for (int m = 0; m < AppGlobals.AppSettings.Frames[j].subframes.Count; m++)
                    {
                        if (LineConsist(prev.Split(' '), AppGlobals.AppSettings.Frames[j].subframes[m].init_tag))
                        {
                            // This follows the same one-group rule as frames. Directly below the
                            // subframe opener its body is offered. Further down, the subframe's
                            // own closer is offered, or, when it has none, the subframe openers
                            // and the frame closer.
                            if (AppGlobals.AppSettings.Frames[j].subframes[m].body.Count == 1)
                            {
                                if (counterDown > 1)
                                {
                                    if (AppGlobals.AppSettings.Frames[j].subframes[m].close_tag == "")
                                    {
                                        complitionFindWords = SubFramesToString(AppGlobals.AppSettings.Frames[j].close_tag);
                                    }
                                    else
                                    {
                                        complitionFindWords = new List<string>() { AppGlobals.AppSettings.Frames[j].subframes[m].close_tag };
                                    }
                                }
                                else
                                {
                                    complitionFindWords = BodyToString(AppGlobals.AppSettings.Frames[j].subframes[m].body);
                                }
                            }
                            else
                            {
                                complitionFindWords = BodyToString(AppGlobals.AppSettings.Frames[j].subframes[m].body, AppGlobals.AppSettings.Frames[j].subframes[m].close_tag);
                            }
                            return complitionFindWords;
                        }
                        else if (LineConsist(prev.Split(' '), AppGlobals.AppSettings.Frames[j].subframes[m].close_tag))
                        {
                            complitionFindWords = SubFramesToString(AppGlobals.AppSettings.Frames[j].close_tag);
                            return complitionFindWords;
                        }
                    }
                }
            }
            return complitionFindWords;
        }
        protected void te_TextChanged(object sender, EventArgs e)
        {
            // Reparses folding only when the caret line contains a frame or subframe tag, so
            // ordinary typing does not rescan the document. A frame type whose init line carries
            // content also refreshes the combo boxes, because frame names may have changed.
            // Several matching tags on one line run the folding update once per match.
            DocumentLine cl = (sender as TextEditor).Document.GetLineByOffset((sender as TextEditor).CaretOffset);
            string cur = (sender as TextEditor).Document.GetText(cl.Offset, cl.Length);
            for (int i = 0; i < AppGlobals.AppSettings.Frames.Count; i++)
            {
                if (LineConsist(cur.Split(' '), AppGlobals.AppSettings.Frames[i].init_tag) || LineConsist(cur.Split(' '), AppGlobals.AppSettings.Frames[i].close_tag))
                {
                    // Folding is refreshed on the edited editor, with its own strategy and folding
                    // manager.
                    ((sender as TextEditor).Tag as Lf2FoldingStrategy).UpdateFoldings((sender as TextEditor).foldingManager, (sender as TextEditor).Document);
                    if (AppGlobals.AppSettings.Frames[i].content_in_init_tag)
                    {
                        UpdateComboBoxs();
                    }
                }
                for (int j = 0; j < AppGlobals.AppSettings.Frames[i].subframes.Count; j++)
                {
                    if (LineConsist(cur.Split(' '), AppGlobals.AppSettings.Frames[i].subframes[j].init_tag) || LineConsist(cur.Split(' '), AppGlobals.AppSettings.Frames[i].subframes[j].close_tag))
                    {
                        ((sender as TextEditor).Tag as Lf2FoldingStrategy).UpdateFoldings((sender as TextEditor).foldingManager, (sender as TextEditor).Document);
                    }
                }
            }
        }
        private void ta_TextEntered(object sender, TextCompositionEventArgs e)
        {
            try
            {
                // Runs after the space is already inserted, so the window offers the next word on
                // the line.
                if (e.Text == " " && NeedShowCompletionWindow(sender as TextArea, e))
                {
                    ShowCompleteionWindow(sender as TextArea);
                }
            }
            catch (Exception ex)
            {
                new wException(ex).ShowDialog();
            }
        }
        private bool NeedShowCompletionWindow(TextArea ta, TextCompositionEventArgs e)
        {
            // Refuses in four cases: while a completion window is open; on a <frame> line with
            // fewer than two words; when the caret is before the line's trimmed end, as when
            // editing inside existing text; and for input that is not a letter, space or '<'.
            // Example: on "abc def" with the caret after 'b', offset 2 is below 7, so no window
            // opens.
            if(completionWindow != null)
            {
                return false;
            }
            DocumentLine cl = ta.Document.GetLineByOffset(ta.Caret.Offset);
            string cur = ta.Document.GetText(cl.Offset, cl.Length);
            string[] words = cur.Split(' ');
            words = AppGlobals.DeleteEmptyElements(words);
            if (words.Length != 0)
            {
                if (words[0] == "<frame>")
                {
                    if (words.Length < 2)
                    {
                        return false;
                    }
                }
            }
            int offset = ta.Caret.Offset - cl.Offset;
            if (offset < cur.TrimEnd().Length)
            {
                return false;
            }
            if (!(char.IsLetter(e.Text[0]) || e.Text[0] == ' ' || e.Text[0] == '<'))
            {
                return false;
            }
            return true;
        }
        private void ta_TextEntering(object sender, TextCompositionEventArgs e)
        {
            // TextEntering fires before the character is inserted, so for a letter or '<' the
            // window opens before the typed character is added. Spaces are left to ta_TextEntered,
            // which runs after insertion.
            if (e.Text[0] != ' ' && NeedShowCompletionWindow(sender as TextArea, e))
            {
                ShowCompleteionWindow(sender as TextArea);
            }
        }
        private void ShowCompleteionWindow(TextArea sender)
        {
            // The word list is rebuilt on every call, so the choices always follow the caret's
            // current context.
            try
            {
                // The field returns to null on Closed, or at once when there are no words to show.
                completionWindow = new CompletionWindow(sender);
                var data = completionWindow.CompletionList.CompletionData;
                List<string> words = GetWordsList(sender);
                for (int i = 0; i < words.Count; i++)
                {
                    data.Add(new MyCompletionData(words[i]));
                }
                // При открытии окна с выбором команд оно подменяет собой старое окно с выбором.
                completionWindow.Closed += delegate { completionWindow = null; };
                if (words.Count > 0)
                {
                    completionWindow.Show();
                }
                else
                {
                    completionWindow = null;
                }
            }
            catch (Exception e)
            {
                new wException(e).ShowDialog();
            }
        }
        // Открываем файл в редакторе.
        private void OpenFile(string fn, cProject.EntityDesc ed, int numPrj)
        {
            // Sets up a tab for one file. The editor records numPrj, installs its own folding,
            // loads highlighting from lf2.xshd beside the program, reads the file, then computes
            // foldings and fills the combo boxes. The tab's Tag keeps the entry, so the save
            // commands know the stored path and whether to encrypt.
            try
            {
                // Создаем новый документ.
                DocumentContent newDoc = new DocumentContent();
                // Задаем имя файла.
                newDoc.Name = "name";
                // Only the file name becomes the tab title, while the full or relative path stays
                // in the entry.
                newDoc.Title = Path.GetFileName(fn);
                newDoc.IsFloatingAllowed = false;
                // Задаем описатель для данного файла.
                newDoc.Tag = ed;
                // Создаем текстовый редактор.
                TextEditor te = new TextEditor();
                // Saving reads numProject from the editor rather than curProject, so a file keeps
                // its project's folder and password even after another project is selected.
                te.numProject = numPrj;
                te.TextArea.TextEntered += ta_TextEntered;
                te.TextArea.TextEntering += ta_TextEntering;
                
                // Each editor keeps its own strategy in Tag and its own folding manager, because
                // UpdateComboBoxs and te_TextChanged read them from there. The fields are
                // overwritten and track only the latest editor.
                foldingStrategy = new Lf2FoldingStrategy();
                te.Tag = foldingStrategy;
                foldingManager = FoldingManager.Install(te.TextArea);
                te.foldingManager = foldingManager;

                // Add the text editor to the document
                newDoc.Content = te;
                // Show the document
                newDoc.Show(DockManager);
                // Select the document (make the active document)
                newDoc.Activate();

                // Добавить событие обработки клавиши. Нужно для того чтобы срабатывала на ctrl+пробел функция.
                te.PreviewKeyDown += new KeyEventHandler(te_PreviewKeyDown);
                // Добавить событие обработки текста. Нужно для обновления сворачивания.
                te.TextChanged += new EventHandler(te_TextChanged);

                // Load the highlighting

                using (XmlTextReader reader = new XmlTextReader(folderpath + "lf2.xshd"))
                {
                    // The highlighting definition is read from disk again for each opened file.
                    te.SyntaxHighlighting = ICSharpCode.AvalonEdit.Highlighting.Xshd.HighlightingLoader.Load(reader, HighlightingManager.Instance);
                }

                // Name the editor.
                te.Name = "name";
                // Show line numbers.
                te.ShowLineNumbers = true;
                // Set the font size to a reasonable size
                te.FontSize = 12;
                te.FontWeight = FontWeights.Bold;
                // Загружаем файл.
                FileStream fs;
                // Plain files go through AvalonEdit's own loader, while crypted files are decoded
                // to text by lf2dat with a password.
                if (!ed.crypted)
                {
                    //Стандартная процедура загрузки файа из AvalonEdit.
                    fs = new FileStream(fn, FileMode.Open, FileAccess.ReadWrite);
                    try
                    {
                        te.Load(fs);
                    }
                    finally
                    {
                        fs.Close();
                    }
                }
                else
                {
                    //Загрузка, если файл-данные шифрованы.
                    string tetext;
                    // A project number of -1 marks a file opened outside any project, which uses
                    // the default password. Otherwise the password of project numPrj is used.
                    if (numPrj == -1)
                    {
                        tetext = lf2dat.functions.DatFileToPlainText(fn, "SiuHungIsAGoodBearBecauseHeIsVeryGood");
                    }
                    else
                    {
                        tetext = lf2dat.functions.DatFileToPlainText(fn, lProjects[numPrj].pass);
                    }
                    te.Text = tetext;
                }
                // Foldings and combo boxes are computed only after the text is in place, because
                // both are derived from it. te.fs then keeps the editor's folding collection for
                // the fold and goto commands.
                foldingStrategy.UpdateFoldings(foldingManager, te.Document);
                UpdateComboBoxs();
                te.fs = (TextSegmentCollection<ICSharpCode.AvalonEdit.Folding.FoldingSection>)foldingManager.AllFoldings;
            }
            catch (Exception e)
            {
                new wException(e).ShowDialog();
            }
        }

        // Выход из программы.
        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            wf.needClose = true;
            Application.Current.Shutdown();
        }
        // Добавляем событие для кнопки "Создать проект".
        private void np_Click(object sender, RoutedEventArgs e)
        {
            cnp_Click(sender, e);
        }
        // Созранить проект.
        public void SaveProject(string fn)
        {
            try
            {
                // Always writes lProjects[curProject], so callers pass that same project's
                // currentpath as fn. EntityDesc is listed as an extra type because the files list
                // holds entries inside untyped ArrayLists.
                cProject project = lProjects[curProject];
                XmlSerializer serializer = new XmlSerializer(typeof(cProject), new Type[] { typeof(cProject.EntityDesc) });
                StreamWriter dfs = new StreamWriter(fn);
                serializer.Serialize(dfs, project);
                dfs.Close();
            }
            catch (Exception e)
            {
                new wException(e).ShowDialog();
            }
        }
        // Загрузить проект.
        private void LoadProject(string fn)
        {
            try
            {
                // Reads a project file, appends it to lProjects, makes it current and builds its
                // tree nodes. currentpath is set to the path the file was read from, so later
                // saves go back to the same file. The node just added under the projects item is
                // looked up at the same index as the project in lProjects.
                cProject project;
                XmlSerializer serializer = new XmlSerializer(typeof(cProject), new Type[] { typeof(cProject.EntityDesc) });
                FileStream dfs = new FileStream(fn, FileMode.Open);
                try
                {
                    project = (cProject)serializer.Deserialize(dfs);
                }
                finally
                {
                    dfs.Close();
                }
                project.currentpath = fn;
                lProjects.Add(project);
                // Делаем этот проект текущим.
                curProject = lProjects.Count - 1;
                // LoadProjectToTreeView reads curProject for every TagDesc it builds, so
                // curProject must be set before that call.
                tviProjects.Tag = new TagDesc(curProject, null, lProjects[curProject].files);
                // Загружаем его содержимое, т.е. папки с файлами и сами файлы.
                LoadProjectToTreeView((project).files[0] as System.Collections.ArrayList, tviProjects);
                // Добавляем данные для item(project) в tv.
                cProject.EntityDesc ed = (cProject.EntityDesc)(lProjects[curProject].files[0]as System.Collections.ArrayList)[0];
                (tviProjects.Items[curProject] as lfTreeViewItem).Tag = new TagDesc(curProject, ed.path, lProjects[curProject].files[0]);
            }
            catch (Exception e)
            {
                new wException(e).ShowDialog();
            }
        }
        public String DetectType(cProject.EntityDesc ed)
        {
            // The returned string is the item type passed to the lfTreeViewItem constructor for
            // file nodes.
            if (ed.crypted)
            {
                return "DatFile";
            }
            else
            {
                return "PlainTextFile";
            }
        }
        // Загружаем конкретный проект в treeView.
        public void LoadProjectToTreeView(System.Collections.ArrayList al, lfTreeViewItem root, int rl = 0)
        {
            try
            {
                // Adds one node for list al under root, then recurses into nested lists. Element 0
                // of al describes the folder or project itself, and the remaining elements are
                // file entries or nested lists. After the increment, rl is 1 for the project's own
                // list, which gets the project menu and type, and 2 or more for folders. Each
                // TagDesc points at the very list or entry its node shows, so tree commands can
                // edit project data through it.
                rl++;
                // Создаем item для проекта.
                lfTreeViewItem newitem = new lfTreeViewItem("Folder") { HeaderText = Path.GetFileName((al[0] as cProject.EntityDesc).path) };
                root.Items.Add(newitem);
                root.textBlock.PreviewKeyDown += etb_KeyDown;
                newitem.Tag = new TagDesc(curProject, (al[0] as cProject.EntityDesc).path, al);
                root.textBlock.Tag = newitem.Tag;
                if (rl > 1)
                {
                    newitem.ContextMenu = (cmc.cmFolder);
                }
                else
                {
                    newitem.HeaderText = Path.GetFileNameWithoutExtension((al[0] as cProject.EntityDesc).path);
                    newitem.textBlock.TextFormat = "Project '{0}'";
                    newitem.ContextMenu = cmc.cmProject;
                    newitem.Type = "Project";
                }
                int i = 1;
                for (i = 1; i < al.Count; i++)
                {
                    if (al[i] is cProject.EntityDesc)
                    {
                        // Создаем новый item для файла.
                        root.textBlock.PreviewKeyDown += etb_KeyDown;
                        // File nodes take the file name only, and their TagDesc holds the entry
                        // object itself rather than a list, which is how openfile_Click tells
                        // files apart from folders.
                        lfTreeViewItem fileitem = new lfTreeViewItem(DetectType(al[i] as cProject.EntityDesc)) { HeaderText = Path.GetFileName((al[i] as cProject.EntityDesc).path) };
                        newitem.Items.Add(fileitem);
                        fileitem.Tag = new TagDesc(curProject, (al[i] as cProject.EntityDesc).path, al[i]);
                        root.textBlock.Tag = fileitem.Tag;
                        fileitem.ContextMenu = (cmc.cmFile);
                    }
                    else
                    {
                        LoadProjectToTreeView((System.Collections.ArrayList)al[i], newitem, rl);
                    }
                }
            }
            catch (Exception e)
            {
                new wException(e).ShowDialog();
            }
        }
        public void RestoreTagDiscInTreeViewItems(System.Collections.ArrayList al, int rl = 0)
        {
            try
            {
                // Walks a project list in the same order as LoadProjectToTreeView and writes each
                // folder and file path to the console. It changes nothing.
                rl++;
                String folderOrProject = (al[0] as cProject.EntityDesc).path;
                Console.WriteLine(folderOrProject);
                for (int i = 1; i < al.Count; i++)
                {
                    if (al[i] is cProject.EntityDesc)
                    {
                        cProject.EntityDesc ced = al[i] as cProject.EntityDesc;
                        Console.WriteLine(ced.path);
                    }
                    else
                    {
                        RestoreTagDiscInTreeViewItems((System.Collections.ArrayList)al[i], rl);
                    }
                }
            }
            catch (Exception e)
            {
                new wException(e).ShowDialog();
            }
        }
        // Добавляем событие для кнопки "Создать проект" в контекстном меню проекта.
        private void cnp_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Creates an empty project: a files list whose first nested list holds only a root
                // entry named after the chosen file. The project file itself is written by
                // pp_Click after the properties dialog. Its path is then appended to projects.txt
                // so the next start loads it.
                System.Windows.Forms.SaveFileDialog saveFileDialog = new System.Windows.Forms.SaveFileDialog();
                saveFileDialog.Filter = "Project file(*.lfp)|*.lfp";
                saveFileDialog.DefaultExt = "lfp";
                if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    string name = Path.GetFileNameWithoutExtension(saveFileDialog.FileName);
                    // Создаем новый проект и добавляем в список проектов.
                    lProjects.Add(new cProject());
                    lProjects[lProjects.Count - 1].currentpath = saveFileDialog.FileName;
                    //Добавляем пароль по умолчанию.
                    lProjects[lProjects.Count - 1].pass = "SiuHungIsAGoodBearBecauseHeIsVeryGood";
                    // Создаем новый item треевью.
                    lfTreeViewItem newitem = new lfTreeViewItem("Project");
                    newitem.textBlock.TextFormat = "Project '{0}'";
                    newitem.HeaderText = name;
                    newitem.ContextMenu = cmc.cmProject;
                    // По умолчанию этот item(project) развернут.
                    newitem.IsExpanded = true;
                    // Добавляем новый item project.
                    (tvExplorer.Items[0] as lfTreeViewItem).Items.Add(newitem);
                    System.Collections.ArrayList tal = new System.Collections.ArrayList();
                    // The root entry is the element 0 that LoadProjectToTreeView and FillsbRunGame
                    // read from files[0].
                    cProject.EntityDesc dirname = new cProject.EntityDesc(name, false);
                    tal.Add(dirname);
                    // Делаем новый проект текущим.
                    curProject = lProjects.Count - 1;
                    // Заполняем список проектов.
                    lProjects[curProject].files.Add(tal);
                    // Добавляем данные для item(project) в tv.
                    newitem.Tag = new TagDesc((tvExplorer.Items[0] as lfTreeViewItem).Items.Count - 1, name, lProjects[curProject].files[lProjects[curProject].files.Count - 1]);
                    // Добавляем новый проект в меню быстрого запуска.
                    FillsbRunGame();
                    // Запускаем пункт "Свойства проекта"
                    pp_Click(sender, e);
                    // By now pp_Click has saved the project to currentpath, so projects.txt
                    // receives the path of an existing file.
                    SaveToProjectsTXT(lProjects[curProject].currentpath);
                }
            }
            catch (Exception ex)
            {
                new wException(ex).ShowDialog();
            }
        }
        // Добавление нового файла в проект или папку из контекстного меню.
        private void andf_Click(object sender, RoutedEventArgs args)
        {
            try
            {
                // Creates an empty file on disk, adds its entry to the list of the selected
                // project or folder node, adds a tree item for it, saves the project and opens the
                // file. The selected item must be a project or folder whose TagDesc holds an
                // ArrayList. Filter index 1 is the dat filter, so that choice marks the entry
                // crypted.
                Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
                saveFileDialog.Filter = "Crypted Little fighter 2 dat file|*.dat|Plain text file|*.txt";
                saveFileDialog.AddExtension = true;
                if ((bool)saveFileDialog.ShowDialog())
                {
                    cProject.EntityDesc ed;
                    if (saveFileDialog.FilterIndex == 1)
                    {
                        saveFileDialog.DefaultExt = "dat";
                        ed = new cProject.EntityDesc(DeletePath(saveFileDialog.FileName), true);
                    }
                    else
                    {
                        saveFileDialog.DefaultExt = "txt";
                        ed = new cProject.EntityDesc(DeletePath(saveFileDialog.FileName), false);
                    }
                    // FileMode.Create makes a new empty file or truncates an existing one of that
                    // name.
                    FileStream fs = new FileStream(saveFileDialog.FileName, FileMode.Create, FileAccess.Write);
                    // Добавляем новый файл в проект.
                    TagDesc td = (TagDesc)(tvExplorer.SelectedItem as lfTreeViewItem).Tag;
                    (td.ptofiles as System.Collections.ArrayList).Add(ed);
                    // Добавляем новый item в treeview.
                    lfTreeViewItem fileitem = new lfTreeViewItem(DetectType(ed)) { HeaderText = Path.GetFileName(saveFileDialog.FileName) };
                    // The new item's TagDesc points at the entry just appended, which is the last
                    // element of the list.
                    fileitem.Tag = new TagDesc(curProject, ed.path, (td.ptofiles as System.Collections.ArrayList)[(td.ptofiles as System.Collections.ArrayList).Count-1]);
                    (tvExplorer.SelectedItem as lfTreeViewItem).Items.Add(fileitem);
                    fileitem.ContextMenu = cmc.cmFile;
                    // Закрываем поток.
                    fs.Close();
                    SaveProject(lProjects[curProject].currentpath);
                    OpenFile(saveFileDialog.FileName, ed, curProject);
                }
            }
            catch (Exception e)
            {
                new wException(e).ShowDialog();
            }
        }

        private string DeletePath(string path)
        {
            // Makes a path relative to the current project's folder when it starts with that
            // folder. With path_to_folder C:\Game, C:\Game\data\a.dat becomes \data\a.dat, whose
            // leading backslash later marks it as relative. D:\x.dat comes back unchanged because
            // the folder is not found at index 0.
            int diff = path.IndexOf(lProjects[curProject].path_to_folder);
            // Only a true prefix is removed.
            if (diff != 0)
            {
                return path;
            }
            else
            {
                path = path.Remove(0, lProjects[curProject].path_to_folder.Length);
                return path;
            }
        }

        // Отлов правого нажатия.
        private void myHandler(object sender, MouseButtonEventArgs args)
        {
            try
            {
                lfTreeViewItem tmpItem = null;
                // The right-clicked element may be the text block or the icon inside the item's
                // header panel, or the item itself. For the first two, the item is two parents up.
                if (args.Source is Borgstrup.EditableTextBlock.EditableTextBlock)
                {
                    tmpItem = ((args.Source as Borgstrup.EditableTextBlock.EditableTextBlock).Parent as StackPanel).Parent as lfTreeViewItem;
                }
                if (args.Source is System.Windows.Controls.Image)
                {
                    tmpItem = ((args.Source as System.Windows.Controls.Image).Parent as StackPanel).Parent as lfTreeViewItem;
                }
                if (args.Source is lfTreeViewItem)
                {
                    tmpItem = (args.Source as lfTreeViewItem);
                }
                if (tmpItem != null)
                {
                    // Selecting the item first lets the context menu commands reach it through
                    // tvExplorer.SelectedItem.
                    tmpItem.Focus();
                    tmpItem.IsSelected = true;
                    TagDesc td = tmpItem.Tag as TagDesc;
                    // The item may already have been selected, so its project is made current here too.
                    tvExplorer_SelectedItemChanged(tvExplorer, null);
                }
            }
            catch (Exception e)
            {
                new wException(e).ShowDialog();
            }
        }
        // Проект выбранного item становится текущим.
        private void tvExplorer_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // curProject becomes the index of the project node among tviProjects' children. This
            // equals the project's index in lProjects only while the tree and the list are kept in
            // the same order.
            lfTreeViewItem lfBuffer = tvExplorer.SelectedItem as lfTreeViewItem;
            // Walks up to the nearest project or projects node and shows its index in the
            // status bar. The root node shows "-1" and leaves curProject as it is.
            while (lfBuffer != null)
            {
                if (lfBuffer.Type == lfTreeViewItem.Projects)
                {
                    (AppLFStudio.statusbar.Items[0] as TextBlock).Text = "-1";
                    break;
                }
                else if (lfBuffer.Type == lfTreeViewItem.Project)
                {
                    curProject = tviProjects.Items.IndexOf(lfBuffer);
                    (AppLFStudio.statusbar.Items[0] as TextBlock).Text = curProject.ToString();
                    break;
                }
                lfBuffer = lfBuffer.Parent as lfTreeViewItem;

            }
        }
        // Событие на контекстное меню для открытия файла.
        private void df_Click(object sender, RoutedEventArgs args)
        {
            lfTreeViewItem tvi = tvExplorer.SelectedItem as lfTreeViewItem;
            TagDesc td = tvi.Tag as TagDesc;
        }
        private void aedf_Click(object sender, RoutedEventArgs args)
        {
            try
            {
                // Adds existing files without copying them. Each entry stores the path, made
                // relative by DeletePath when it lies under the project folder. All chosen files
                // share the crypted flag of the chosen filter, and the project is saved once after
                // the loop.
                Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
                openFileDialog.Multiselect = true;
                openFileDialog.Filter = "Crypted Little fighter 2 dat file|*.dat|Plain text file|*.txt";
                if (openFileDialog.ShowDialog().Value)
                {
                    for (int i = 0; i < openFileDialog.FileNames.Length; i++)
                    {
                        cProject.EntityDesc ed;
                        if (openFileDialog.FilterIndex == 1)
                        {
                            openFileDialog.DefaultExt = "dat";
                            ed = new cProject.EntityDesc(DeletePath(openFileDialog.FileNames[i]), true);
                        }
                        else
                        {
                            openFileDialog.DefaultExt = "txt";
                            ed = new cProject.EntityDesc(DeletePath(openFileDialog.FileNames[i]), false);
                        }
                        // Добавляем новый файл в проект.
                        TagDesc td = (TagDesc)(tvExplorer.SelectedItem as lfTreeViewItem).Tag;
                        (td.ptofiles as System.Collections.ArrayList).Add(ed);
                        // Добавляем новый item в treeview.
                        lfTreeViewItem fileitem = new lfTreeViewItem(DetectType(ed)) { HeaderText = Path.GetFileName(openFileDialog.FileNames[i]) };
                        fileitem.Tag = new TagDesc(curProject, ed.path, (td.ptofiles as System.Collections.ArrayList)[(td.ptofiles as System.Collections.ArrayList).Count - 1]);
                        (tvExplorer.SelectedItem as lfTreeViewItem).Items.Add(fileitem);
                        fileitem.ContextMenu = cmc.cmFile;
                    }
                    SaveProject(lProjects[curProject].currentpath);
                }
            }
            catch (Exception e)
            {
                new wException(e).ShowDialog();
            }
        }
        private void tvi_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
        }
        private void anf_Click(object sender, RoutedEventArgs args)
        {
            try
            {
                // A folder is a new nested list whose element 0 names it, and nothing is created
                // on disk. Cancelling the dialog leaves the project unchanged.
                wCreateNewFolder wcnf = new wCreateNewFolder();
                if (wcnf.ShowDialog() != true)
                {
                    return;
                }

                // Добавляем новую папку в проект.
                cProject.EntityDesc ed = new cProject.EntityDesc(wcnf.foldername, false);
                System.Collections.ArrayList arr = new System.Collections.ArrayList();
                arr.Add(ed);

                TagDesc td = (TagDesc)(tvExplorer.SelectedItem as lfTreeViewItem).Tag;
                (td.ptofiles as System.Collections.ArrayList).Add(arr);
                // Добавляем новый item в treeview.
                lfTreeViewItem folderitem = new lfTreeViewItem("Folder") { HeaderText = wcnf.foldername };
                folderitem.Tag = new TagDesc(curProject, wcnf.foldername, (td.ptofiles as System.Collections.ArrayList)[(td.ptofiles as System.Collections.ArrayList).Count - 1]);
                folderitem.ContextMenu = cmc.cmFolder;
                (tvExplorer.SelectedItem as lfTreeViewItem).Items.Add(folderitem);
                SaveProject(lProjects[curProject].currentpath);
            }
            catch (Exception e)
            {
                new wException(e).ShowDialog();
            }
        }
        private void of_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Opens files outside any project: the entries keep absolute paths and numPrj is
                // -1. Each file has its own try, so an unreadable file is reported in a message
                // box and the rest still open.
                Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
                openFileDialog.Multiselect = true;
                openFileDialog.Filter = "Crypted Little fighter 2 dat file|*.dat|Plain text file|*.txt";
                if ((bool)openFileDialog.ShowDialog())
                {
                    cProject.EntityDesc ed;
                    for (int i = 0; i < openFileDialog.FileNames.Length; i++)
                    {
                        try
                        {
                            if (openFileDialog.FilterIndex == 1)
                            {
                                ed = new cProject.EntityDesc(openFileDialog.FileNames[i], true);
                            }
                            else
                            {
                                ed = new cProject.EntityDesc(openFileDialog.FileNames[i], false);
                            }
                            OpenFile(openFileDialog.FileNames[i], ed, -1);
                        }
                        catch (Exception ex)
                        {
                            System.Windows.Forms.MessageBox.Show("Error: Could not read file from disk. Original error: " + ex.Message);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                new wException(ex).ShowDialog();
            }
        }
        // Если в конце строк есть пробелы и прочее, то они удаляются.
        private void delspaces_Click(object sender, RoutedEventArgs e)
        {
            // The finally block attaches te_TextChanged again to the active document even when the
            // edits fail.
            try
            {
                try
                {
                    TextEditor te = (DockManager.ActiveContent as DocumentContent).Content as TextEditor;
                    // te_TextChanged is detached during the edits so that no removal triggers the
                    // folding check. A new delegate with the same target and method compares
                    // equal, so -= removes the attached one.
                    te.TextChanged -= new EventHandler(te_TextChanged);
                    for (int j = 0; j < te.LineCount; j++)
                    {
                        string line = te.Document.GetText(te.Document.Lines[j].Offset, te.Document.Lines[j].Length);
                        // Removing only trailing characters keeps the line count the same, so
                        // index j stays valid. Example: "abc  " has length 5 and trims to 3, so 2
                        // characters are removed starting at line offset 3.
                        int trimcount = line.Length - line.TrimEnd().Length;
                        te.Document.Remove(te.Document.Lines[j].Offset + te.Document.Lines[j].Length - trimcount, trimcount);
                    }
                }
                catch (Exception ex)
                {
                    new wException(ex).ShowDialog();
                }
            }
            finally
            {
                ((DockManager.ActiveContent as DocumentContent).Content as TextEditor).TextChanged += new EventHandler(te_TextChanged);
            }
        }
        private void delemptyline_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                try
                {
                    // Removes each line that is blank after Trim, together with its line break
                    // (TotalLength). After a removal the next line moves into index j, so j steps
                    // back to test it. An empty last line has nothing to remove, so j does not
                    // step back there; otherwise the same index would repeat forever.
                    TextEditor te = (DockManager.ActiveContent as DocumentContent).Content as TextEditor;
                    te.TextChanged -= new EventHandler(te_TextChanged);
                    for (int j = 0; j < te.LineCount; j++)
                    {
                        string line = te.Document.GetText(te.Document.Lines[j].Offset, te.Document.Lines[j].TotalLength).Trim();
                        if (line.Length == 0)
                        {
                            te.Document.Remove(te.Document.Lines[j].Offset, te.Document.Lines[j].TotalLength);
                            if (j != te.LineCount - 1)
                            {
                                j--;
                            }
                        }
                    } 
                    // Removes the final line break, whole, when the document ends with one.
                    DocumentLine beforelast = te.Document.Lines[te.Document.Lines.Count - 1].PreviousLine;
                    if (beforelast != null && te.Document.Lines[te.Document.Lines.Count - 1].Length == 0)
                    {
                        // For text ending in a line break, such as a\r\n, the last line is empty
                        // and the line before it has Length 1 and TotalLength 3. The two break
                        // characters at offset 1 are removed, leaving a.
                        te.Document.Remove(beforelast.Offset + beforelast.Length, beforelast.TotalLength - beforelast.Length);
                    }
                }
                catch (Exception ex)
                {
                    new wException(ex).ShowDialog();
                }
            }
            finally
            {
                ((DockManager.ActiveContent as DocumentContent).Content as TextEditor).TextChanged += new EventHandler(te_TextChanged);
            }
        }
        public void GenerateError()
        {
            // Indexing an empty list throws ArgumentOutOfRangeException, so every call ends in
            // that exception.
            List<int> ls = new List<int>();
            ls[55] = 4;
        }

        private void ndf_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Creates an empty file outside any project and opens it. Its entry keeps the
                // absolute path, and choosing dat marks it crypted, so saving encrypts it with the
                // default password.
                Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
                saveFileDialog.Filter = "Crypted Little fighter 2 dat file|*.dat|Plain text file|*.txt";
                if ((bool)saveFileDialog.ShowDialog())
                {
                    cProject.EntityDesc ed;
                    if (saveFileDialog.FilterIndex == 1)
                    {
                        ed = new cProject.EntityDesc(saveFileDialog.FileName, true);
                    }
                    else
                    {
                        ed = new cProject.EntityDesc(saveFileDialog.FileName, false);
                    }
                    FileStream fs = new FileStream(saveFileDialog.FileName, FileMode.Create);
                    fs.Close();
                    OpenFile(saveFileDialog.FileName, ed, -1);
                }
            }
            catch (Exception ex)
            {
                new wException(ex).ShowDialog();
            }
        }
        private void sf_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Saves the active document. Crypted entries are encoded by lf2dat with the
                // password of the editor's own project, or the default password for files outside
                // projects. Plain entries are overwritten using Encoding.Default, the system's
                // ANSI code page. Errors are shown in a plain message box.
                string pf;
                cProject.EntityDesc ed = (cProject.EntityDesc)(DockManager.ActiveContent as DocumentContent).Tag;
                TextEditor te = (DockManager.ActiveContent as DocumentContent).Content as TextEditor;
                // A leading backslash marks a path relative to the editor's project folder, as
                // produced by DeletePath.
                if (ed.path[0].CompareTo('\\') == 0)
                {
                    pf = lProjects[te.numProject].path_to_folder + ed.path;
                }
                else
                {
                    pf = ed.path;
                }
                if (ed.crypted)
                {
                    if (te.numProject != -1)
                    {
                        lf2dat.functions.PlainTextToDatFile(te.Text, pf, lProjects[te.numProject].pass, "");
                    }
                    else
                    {
                        lf2dat.functions.PlainTextToDatFile(te.Text, pf, "SiuHungIsAGoodBearBecauseHeIsVeryGood", "");
                    }
                }
                else
                {
                    StreamWriter sw = new StreamWriter(pf, false, Encoding.Default);
                    sw.Write(te.Text);
                    sw.Close();
                }
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("Error: " + ex.Message);
            }
        }
        private void sall_Click(object sender, RoutedEventArgs e)
        {
            // Relative paths resolve against each document's own project.
            for (int i = 0; i < DockManager.Documents.Count; i++)
            {
                // Applies the sf_Click steps to every open document in turn.
                TextEditor te= (DockManager.Documents[i].Content) as TextEditor;
                string pf;
                cProject.EntityDesc ed = (cProject.EntityDesc)DockManager.Documents[i].Tag;
                if (ed.path[0].CompareTo('\\') == 0)
                {
                    pf = lProjects[te.numProject].path_to_folder + ed.path;
                }
                else
                {
                    pf = ed.path;
                }
                if (ed.crypted)
                {
                    if (te.numProject != -1)
                    {
                        lf2dat.functions.PlainTextToDatFile(te.Text, pf, lProjects[te.numProject].pass, "");
                    }
                    else
                    {
                        lf2dat.functions.PlainTextToDatFile(te.Text, pf, "SiuHungIsAGoodBearBecauseHeIsVeryGood", "");
                    }
                }
                else
                {
                    StreamWriter sw = new StreamWriter(pf, false, Encoding.Default);
                    sw.Write(te.Text);
                    sw.Close();
                }
            }
        }
        private void cf_Click(object sender, RoutedEventArgs e)
        {
            (DockManager.ActiveContent as DocumentContent).Close();
        }
        private void caf_Click(object sender, RoutedEventArgs e)
        {
            // Closing removes the document from the collection, so index 0 always names the next
            // one, and the count is read beforehand. With 3 documents the loop closes Documents[0]
            // three times.
            int j = DockManager.Documents.Count;
            for (int i = 0; i < j; i++)
            {
                DockManager.Documents[0].Close();
            }
        }
        // Обработка нажатия кнопки "Добавить проект" из контекстного меню проекта.
        private void aep_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
            openFileDialog.Filter = "Project file(*.lfp)|*.lfp";
            openFileDialog.Multiselect = true;

            if ((bool)openFileDialog.ShowDialog())
            {
                // Each chosen project is loaded, becomes current and is appended to projects.txt.
                // The quick-run menu is rebuilt once after all of them.
                for (int i = 0; i < openFileDialog.FileNames.Length; i++)
                {
                    LoadProject(openFileDialog.FileNames[i]);
                    SaveToProjectsTXT(openFileDialog.FileNames[i]);
                }
                // Добавляем новый проект в меню быстрого запуска.
                FillsbRunGame();
            }
        }
        private void SaveToProjectsTXT(string fn)
        {
            // Appends a line to the "projects.txt" in folderpath, which the constructor reads.
            StreamWriter sw = new StreamWriter(folderpath + "projects.txt", true, Encoding.UTF8);
            sw.WriteLine(fn);
            sw.Close();
        }
        // Показать или скрыть панель проектов.
        private void test_Click(object sender, RoutedEventArgs e)
        {
            // Toggles the project panel. prj follows the panel state here, and dc_StateChanged
            // also updates it when the panel is closed or shown another way.
            if (dc.State == DockableContentState.Hidden)
            {
                dc.Show();
                prj.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                dc.Close();
                prj.Visibility = System.Windows.Visibility.Hidden;
            }
        }
        // Просмотр свойств текущего проекта.
        private void pp_Click(object sender, RoutedEventArgs e)
        {
            // The dialog receives the project object itself, so the save right after it writes
            // whatever the dialog changed, such as the exe path.
            wProject wPrj = new wProject(lProjects[curProject]);
            wPrj.ShowDialog();
            SaveProject(lProjects[curProject].currentpath);
        }
        // Запуск игры.
        public void rungame_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Acts on curProject. If its exe is missing, the properties dialog is shown first.
                // The process then starts with the project folder as working directory.
                if (!File.Exists(lProjects[curProject].path_to_exe))
                {
                    wProject wp = new wProject(lProjects[curProject]);
                    wp.ShowDialog();
                }
                ProcessStartInfo info = new ProcessStartInfo();
                info.FileName = lProjects[curProject].path_to_exe;
                info.WorkingDirectory = lProjects[curProject].path_to_folder;
                System.Diagnostics.Process.Start(info);
            }
            catch (Exception ex)
            {
                new wException(ex).ShowDialog();
            }
        }
        // Удаление проекта.
        public void delproject_Click(object sender, RoutedEventArgs e)
        {
            // Removes the project only from memory, the tree and projects.txt; its project file
            // and data files stay on disk. Example: with projects 0, 1 and 2 and curProject 1, the
            // node and list entry at 1 go, editors of project 2 move to 1, and curProject becomes
            // 1, the new last index.
            try
            {
                // curProject is the index of the clicked project's node under the projects item,
                // as the walk-up in tvExplorer_SelectedItemChanged found it.
                tviProjects.Items.RemoveAt(curProject);
                lProjects.RemoveAt(curProject);
                // Open files of the later projects keep their project, which is now one index lower.
                for (int i = 0; i < DockManager.Documents.Count; i++)
                {
                    TextEditor te = DockManager.Documents[i].Content as TextEditor;
                    if (te.numProject > curProject)
                    {
                        te.numProject--;
                    }
                }
                if (lProjects.Count == 0)
                {
                    curProject = -1;
                }
                else
                {
                    curProject = lProjects.Count - 1;
                }
                // Opening the writer without append truncates projects.txt, and the loop then
                // writes one line per remaining project in list order.
                StreamWriter sw = new StreamWriter(folderpath + "projects.txt");
                sw.Close();
                for (int i = 0; i < lProjects.Count; i++)
                {
                    SaveToProjectsTXT(lProjects[i].currentpath);
                }
                // Обновляем панель быстрого запуска.
                FillsbRunGame();
            }
            catch (Exception ex)
            {
                new wException(ex).ShowDialog();
            }
        }
        // Обработка изменения состояния панели проектов.
        public void dc_StateChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                // While the panel is hidden, the menu items showpe and prj become visible so the
                // panel can be brought back. While it is shown, they are hidden.
                if (dc.State == DockableContentState.Hidden)
                {
                    showpe.Visibility = Visibility.Visible;
                    prj.Visibility = Visibility.Visible;
                }
                else
                {
                    showpe.Visibility = Visibility.Hidden;
                    prj.Visibility = Visibility.Hidden;
                }
            }
            catch (Exception ex)
            {
                new wException(ex).ShowDialog();
            }
        }
        private void prj_SubmenuOpened(object sender, RoutedEventArgs e)
        {
            try
            {
                // Item 2 of this submenu is enabled only while lProjects holds at least one
                // project.
                if (lProjects.Count == 0)
                {
                    (((sender as MenuItem).Items[2]) as MenuItem).IsEnabled = false;
                }
                else
                {
                    (((sender as MenuItem).Items[2]) as MenuItem).IsEnabled = true;
                }
            }
            catch (Exception ex)
            {
                new wException(ex).ShowDialog();
            }
        }
        private void undo_Click(object sender, RoutedEventArgs e)
        {
            ((DockManager.ActiveContent as DocumentContent).Content as TextEditor).Document.UndoStack.Undo();
        }
        private void Redo_Click(object sender, RoutedEventArgs e)
        {
            ((DockManager.ActiveContent as DocumentContent).Content as TextEditor).Document.UndoStack.Redo();
        }
        private void Cut_Click(object sender, RoutedEventArgs e)
        {
            ((DockManager.ActiveContent as DocumentContent).Content as TextEditor).Cut();
        }
        private void Copy_Click(object sender, RoutedEventArgs e)
        {
            ((DockManager.ActiveContent as DocumentContent).Content as TextEditor).Copy();
        }
        private void Paste_Click(object sender, RoutedEventArgs e)
        {
            ((DockManager.ActiveContent as DocumentContent).Content as TextEditor).Paste();
        }
        private void selectall_Click(object sender, RoutedEventArgs e)
        {
            ((DockManager.ActiveContent as DocumentContent).Content as TextEditor).SelectAll();
        }
        /// <summary>
        /// Removes the selected text. With no selection the length is 0 and the document is
        /// unchanged.
        /// </summary>
        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            ((DockManager.ActiveContent as DocumentContent).Content as TextEditor).TextArea.Document.Remove(((DockManager.ActiveContent as DocumentContent).Content as TextEditor).SelectionStart, ((DockManager.ActiveContent as DocumentContent).Content as TextEditor).SelectionLength);
        }
        // Удаление файла из контекстного меню файла.
        private void delfile_Click(object sender, RoutedEventArgs e)
        {
            // Removes the selected node's entry from its parent's list and the node from the tree,
            // then saves the current project. The entry is found with IndexOf on the object the
            // node's TagDesc holds. The file on disk is kept.
            lfTreeViewItem folder = (tvExplorer.SelectedItem as lfTreeViewItem).Parent as lfTreeViewItem;
            TagDesc tdfolder = folder.Tag as TagDesc;
            System.Collections.ArrayList alfilepath = tdfolder.ptofiles as System.Collections.ArrayList;
            TagDesc tddelitem = (tvExplorer.SelectedItem as lfTreeViewItem).Tag as TagDesc;
            int indexdelete = alfilepath.IndexOf(tddelitem.ptofiles);
            alfilepath.RemoveAt(indexdelete);
            folder.Items.RemoveAt(folder.Items.IndexOf(tvExplorer.SelectedItem));
            SaveProject(lProjects[curProject].currentpath);
        }
        
        private void delfolder_Click(object sender, RoutedEventArgs e)
        {
            // A folder node's TagDesc holds its nested list, which is itself an element of the
            // parent list. The same removal therefore works for folders and drops everything
            // inside them.
            delfile_Click(sender, e);
        }
        private void edit_SubmenuOpened(object sender, RoutedEventArgs e)
        {
            bool buf;
            // Every edit item is enabled only while a document is open. Items[0] and Items[1] then
            // follow the active editor's CanUndo and CanRedo.
            if (DockManager.Documents.Count == 0)
            {
                buf = false;
            }
            else
            {
                buf = true;
            }
            for (int i = 0; i < ((sender as MenuItem).Items.Count); i++)
            {
                if (!((sender as MenuItem).Items[i] is Separator))
                {
                    ((sender as MenuItem).Items[i] as MenuItem).IsEnabled = buf;
                }
            }
            if (buf)
            {
                if (((DockManager.ActiveContent as DocumentContent).Content as TextEditor).CanUndo)
                {
                    ((sender as MenuItem).Items[0] as MenuItem).IsEnabled = true;
                }
                else
                {
                    ((sender as MenuItem).Items[0] as MenuItem).IsEnabled = false;
                }
                if (((DockManager.ActiveContent as DocumentContent).Content as TextEditor).CanRedo)
                {
                    ((sender as MenuItem).Items[1] as MenuItem).IsEnabled = true;
                }
                else
                {
                    ((sender as MenuItem).Items[1] as MenuItem).IsEnabled = false;
                }
            }
        }
        // Открытие файла из контекстного меню файла.
        private void openfile_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only file nodes open: project and folder nodes hold an ArrayList and are
                // ignored. A path starting with a backslash is relative and is joined to
                // curProject's folder, and the new editor is tied to curProject.
                if (tvExplorer.SelectedItem == null)
                {
                    return;
                }
                TagDesc td = (tvExplorer.SelectedItem as lfTreeViewItem).Tag as TagDesc;
                if (td.ptofiles is System.Collections.ArrayList)
                {
                    return;
                }
                string pathtofile = td.pathtofile;
                if (pathtofile[0].CompareTo('\\') == 0)
                {
                    OpenFile(lProjects[curProject].path_to_folder + td.pathtofile, td.ptofiles as cProject.EntityDesc, curProject);
                }
                else
                {
                    OpenFile(td.pathtofile, td.ptofiles as cProject.EntityDesc, curProject);
                }
            }
            catch(Exception ex)
            {
                new wException(ex).ShowDialog();
            }
        }
        private void tvExplorer_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The root projects node is skipped. Other folder and project nodes reach
                // openfile_Click, which ignores them.
                if (!((sender as TreeView).SelectedItem is lfTreeViewItem))
                {
                    return;
                }
                if ((((sender as TreeView).SelectedItem)as lfTreeViewItem).Type == lfTreeViewItem.Projects)
                {
                    return;
                }
                openfile_Click(sender, null);
            }
            catch (Exception ex)
            {
                new wException(ex).ShowDialog();
            }
        }
        private void tvExplorer_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F2)
            {
                SetCurrentItemInEditMode(true);
            }
        }
        private void SetCurrentItemInEditMode(bool EditMode)
        {
            try
            {
                // The header is a StackPanel whose second child is the editable text. Removing the
                // handler before adding it keeps it attached exactly once however often F2 is
                // pressed. Items marked non-editable, such as the root, are left alone.
                if (tvExplorer.SelectedItem is lfTreeViewItem)
                {
                    lfTreeViewItem tmp = tvExplorer.SelectedItem as lfTreeViewItem;
                    if ((tmp.Header as StackPanel).Children[1] is EditableTextBlock)
                    {
                        EditableTextBlock etb = (tmp.Header as StackPanel).Children[1] as EditableTextBlock;
                        etb.PreviewKeyDown -= this.etb_KeyDown;
                        etb.PreviewKeyDown += this.etb_KeyDown;
                        if (etb.IsEditable)
                        {
                            etb.IsInEditMode = EditMode;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                new wException(e).ShowDialog();
            }
        }
        private void etb_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Enter commits a rename. For a folder or project node, element 0 of its list
                // takes the new text as its path. For a file node, the file is moved on disk and
                // the paths in the entry and TagDesc are updated. Both cases then save the current
                // project and rebuild the quick-run menu, whose captions come from root paths.
                // Escape only saves.
                if (e.Key == Key.Return)
                {
                    EditableTextBlock newetb = sender as EditableTextBlock;
                    TagDesc tditem = (tvExplorer.SelectedItem as lfTreeViewItem).Tag as TagDesc;
                    if (tditem.ptofiles is System.Collections.ArrayList)
                    {
                        cProject.EntityDesc fe = (tditem.ptofiles as System.Collections.ArrayList)[0] as cProject.EntityDesc;
                        fe.path = newetb.Text;
                    }
                    if (tditem.ptofiles is cProject.EntityDesc)
                    {
                        cProject.EntityDesc ntd = tditem.ptofiles as cProject.EntityDesc;
                        // The old name is cut from its last occurrence in the path, the file name,
                        // and the new name is appended. The file on disk is moved to match.
                        int delindex = ntd.path.LastIndexOf(newetb.oldText);
                        StringBuilder sb = new StringBuilder(ntd.path);
                        sb.Remove(delindex, ntd.path.Length - delindex);
                        sb.Append(newetb.Text);
                        // An absolute path is moved as it stands, while a relative one is moved
                        // inside curProject's folder.
                        if (ntd.path[0].CompareTo('\\') != 0)
                        {
                            File.Move((tditem.ptofiles as cProject.EntityDesc).path, sb.ToString());
                        }
                        else
                        {
                            File.Move(lProjects[curProject].path_to_folder + (tditem.ptofiles as cProject.EntityDesc).path, lProjects[curProject].path_to_folder + sb.ToString());
                        }
                        (tditem.ptofiles as cProject.EntityDesc).path = sb.ToString();
                        // openfile_Click opens the item by this path.
                        tditem.pathtofile = sb.ToString();
                    }
                    SaveProject(lProjects[curProject].currentpath);
                    FillsbRunGame();
                }
                else if (e.Key == Key.Escape)
                {
                    SaveProject(lProjects[curProject].currentpath);
                }
            }
            catch (Exception ex)
            {
                new wException(ex).ShowDialog();
            }
        }
        private void tvExplorer_MouseDown(object sender, MouseButtonEventArgs e)
        {
            //Save the mouse down info
            if (e.ChangedButton == MouseButton.Left)
            {
                _lastMouseDown = e.GetPosition(tvExplorer);
            }
        }
        private void tvExplorer_MouseMove(object sender, MouseEventArgs e)
        {
            // A drag starts only with the left button down, no context menu open, and a move of
            // more than 10 pixels on either axis from the press point. DoDragDrop blocks until the
            // drop ends, during which the Drop handler sets _target. Only a Move onto a folder or
            // project with a different header then calls CopyItem.
            try
            {
                //Handle the event if this is a left click and we are not
                //Editing, or right-clicking to show a menu
                if (e.LeftButton == MouseButtonState.Pressed &&
                    !cmc.cmProject.IsVisible && !cmc.cmProjects.IsVisible && !cmc.cmFolder.IsVisible && !cmc.cmFile.IsVisible)
                {

                    // Get the current mouse position
                    Point mousePos = e.GetPosition(tvExplorer);
                    // Calculate the distance
                    Vector diff = _lastMouseDown - mousePos;
                    // If the mouse moved a reasonable amount..
                    if (Math.Abs(diff.X) > 10 || Math.Abs(diff.Y) > 10)
                    {
                        // Set the dragged item
                        draggedItem = (lfTreeViewItem)(tvExplorer.SelectedItem);
                        if (draggedItem != null)
                        {
                            // Drag...
                            DragDropEffects finalDropEffect = DragDrop.DoDragDrop(
                                tvExplorer,
                                tvExplorer.SelectedValue,
                                DragDropEffects.Move);

                            //Handle drop on other item
                            if ((finalDropEffect == DragDropEffects.Move) && (_target != null))
                            {
                                if ((_target.Type == "Folder") || (_target.Type == "Project"))
                                {
                                    if (!draggedItem.HeaderText.Equals(_target.HeaderText))
                                    {
                                        // Confirm move operation?
                                        CopyItem(draggedItem, _target);
                                        //Reset target item 
                                        _target = null;
                                        draggedItem = null;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                new wException(ex).ShowDialog();
            }
        }
        private void tvExplorer_DragOver(object sender, DragEventArgs e)
        {
            // Sets the drag effect from CheckDropTarget for the item under the pointer. Within 10
            // pixels of the press point the effect is left unchanged.
            try
            {
                Point mousePos = e.GetPosition(tvExplorer);
                Vector diff = _lastMouseDown - mousePos;
                // If the mouse moved a reasonable amount..
                if (Math.Abs(diff.X) > 10 || Math.Abs(diff.Y) > 10)
                {
                    // Verify that this is a valid drop and then store the drop target
                    lfTreeViewItem item = GetNearestContainer(e.OriginalSource as UIElement);
                    if (CheckDropTarget(draggedItem, item))
                    {
                        e.Effects = DragDropEffects.Move;
                    }
                    else
                    {
                        e.Effects = DragDropEffects.None;
                    }
                }
                e.Handled = true;
            }
            catch (Exception ex)
            {
                new wException(ex).ShowDialog();
            }
        }
        // Alter the drop target to match the dragged item
        private void tvExplorer_Drop(object sender, DragEventArgs e)
        {
            try
            {
                // Records the item under the drop point as _target. tvExplorer_MouseMove performs
                // the move after DoDragDrop returns.
                e.Effects = DragDropEffects.None;
                e.Handled = true;

                // Verify that this is a valid drop and then store the drop target
                lfTreeViewItem item = GetNearestContainer(e.OriginalSource as UIElement);
                if (item != null && draggedItem != null)
                {
                    _target = item;
                    e.Effects = DragDropEffects.Move;
                }
            }
            catch (Exception ex)
            {
                new wException(ex).ShowDialog();
            }
        }
        // Checks whether the item may be dropped onto the target
        private bool CheckDropTarget(lfTreeViewItem _sourceItem, lfTreeViewItem _targetItem)
        {
            try
            {
                // A drop is allowed only onto a folder or project node whose header differs from
                // the dragged item's, and only for items that are neither project nor root nodes.
                // Files and folders can move, but projects cannot. On error the exception is shown
                // and the drop refused.
                if (_targetItem == null)
                {
                    return false;
                }
                //Check whether the target item is meeting your condition
                bool _canDrop = false;
                if (!_sourceItem.HeaderText.Equals(_targetItem.HeaderText))
                {
                    if ((_targetItem.Type == "Folder") || (_targetItem.Type == "Project"))
                    {
                        if ((_sourceItem.Type != "Project") && (_sourceItem.Type != "Projects"))
                        {
                            _canDrop = true;
                        }
                    }
                }
                return _canDrop;
            }
            catch (Exception ex)
            {
                new wException(ex).ShowDialog();
                return false;
            }
        }

        private void CopyItem(lfTreeViewItem _sourceItem, lfTreeViewItem _targetItem)
        {
            //Asking user wether he want to drop the dragged TreeViewItem here or not
            if (System.Windows.MessageBox.Show("Would you like to drop " + _sourceItem.HeaderText + " into " + _targetItem.HeaderText, "", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                try
                {
                    //adding dragged TreeViewItem in target TreeViewItem
                    addChild(_sourceItem, _targetItem);
                    //finding Parent TreeViewItem of dragged TreeViewItem 

                    TagDesc targetTD = _targetItem.Tag as TagDesc;
                    TagDesc sourceTD = _sourceItem.Tag as TagDesc;
                    // The parent node's TagDesc holds the list that contains the dragged entry,
                    // and indexdelete is its position there.
                    lfTreeViewItem parentItem = (lfTreeViewItem)(_sourceItem.Parent);
                    TagDesc sourceparentItem = (TagDesc)parentItem.Tag;
                    System.Collections.ArrayList alfilepath = (System.Collections.ArrayList)sourceparentItem.ptofiles;
                    TagDesc tddelitem = (TagDesc)_sourceItem.Tag;
                    int indexdelete = alfilepath.IndexOf(tddelitem.ptofiles);
                    // Copy the source entry into the target list. The moved item shares sourceTD, so
                    // sourceTD is pointed at the copy, the entry that the project saves.
                    System.Collections.ArrayList alsource;
                    cProject.EntityDesc entrycopy;
                    if (sourceTD.ptofiles is System.Collections.ArrayList)
                    {
                        // ArrayList.Clone is shallow, so the new list holds the same entries and
                        // nested lists as the old one and only the top-level list object is new.
                        alsource = (sourceTD.ptofiles as System.Collections.ArrayList).Clone()as System.Collections.ArrayList;
                        sourceTD.ptofiles = alsource;
                        
                        (targetTD.ptofiles as System.Collections.ArrayList).Add(alsource);
                    }
                    else
                    {
                        // A file entry is copied into a new EntityDesc with the same path and
                        // crypted flag. The path is unchanged, so the file stays where it was on
                        // disk.
                        entrycopy = new cProject.EntityDesc((alfilepath[indexdelete] as cProject.EntityDesc).path, (alfilepath[indexdelete] as cProject.EntityDesc).crypted);
                        sourceTD.ptofiles = entrycopy;
                        (targetTD.ptofiles as System.Collections.ArrayList).Add(entrycopy);
                    }
                    alfilepath.RemoveAt(indexdelete);
                    //Finding the Parent ItemControl of dragged TreeViewItem 

                    ItemsControl parent = FindVisualParent<lfTreeViewItem>(_sourceItem);
                    //if parent is null then remove from TreeView else remove from Parent ItemControl
                    if (parent == null)
                    {
                        tvExplorer.Items.Remove(_sourceItem);
                    }
                    else
                    {
                        parent.Items.Remove(_sourceItem);
                    }
                    SaveProject(lProjects[curProject].currentpath);
                }
                catch (Exception ex)
                {
                    new wException(ex).ShowDialog();
                }
            }
        }
        public void addChild(lfTreeViewItem _sourceItem, lfTreeViewItem _targetItem)
        {
            try
            {
                // Copies a node and its subtree under the target recursively. Each copy shares the
                // source's Tag object, so it edits the same TagDesc as the original.
                lfTreeViewItem item = new lfTreeViewItem(_sourceItem.Type);
                item.Tag = _sourceItem.Tag;
                item.HeaderText = _sourceItem.HeaderText;
                _targetItem.Items.Add(item);
                foreach (lfTreeViewItem tvi in _sourceItem.Items)
                {
                    addChild(tvi, item);
                }
            }
            catch (Exception e)
            {
                new wException(e).ShowDialog();
            }
        }
        //Helper to search up the VisualTree
        private static TObject FindVisualParent<TObject>(UIElement child) where TObject : UIElement
        {
            try
            {
                // Starts from the parent of child, so child itself is never returned. Returns null
                // when child is null or the top of the visual tree is reached.
                if (child == null)
                {
                    return null;
                }

                UIElement parent = VisualTreeHelper.GetParent(child) as UIElement;

                while (parent != null)
                {
                    TObject found = parent as TObject;
                    if (found != null)
                    {
                        return found;
                    }
                    else
                    {
                        parent = VisualTreeHelper.GetParent(parent) as UIElement;
                    }
                }
            }
            catch (Exception e)
            {
                new wException(e).ShowDialog();
            }
            return null;
        }
        //Helper to search up the VisualTree
        private lfTreeViewItem GetNearestContainer(UIElement element)
        {
            // Unlike FindVisualParent, this tests the element itself first, so an element that is
            // an item returns that item. Returns null when no item encloses the element.
            lfTreeViewItem container = element as lfTreeViewItem;
            while ((container == null) && (element != null))
            {
                element = VisualTreeHelper.GetParent(element) as UIElement;
                container = element as lfTreeViewItem;
            }
            return container;
        }
        private void ClearCurrentTextArea(TextEditor te)
        {
        }
        private void foldall_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Uses the folding collection that OpenFile saved in the editor's fs.
                // FindFirstSegmentWithStartAfter(0) yields the segment with the smallest start at
                // or after offset 0, so the walk covers every folding in document order.
                TextEditor currentEditor = (DockManager.ActiveContent as DocumentContent).Content as TextEditor;
                TextSegmentCollection<ICSharpCode.AvalonEdit.Folding.FoldingSection> fs = currentEditor.fs;
                var current = fs.FindFirstSegmentWithStartAfter(0);
                while (current != null)
                {
                    current.IsFolded = true;
                    current = fs.GetNextSegment(current);
                }
            }
            catch (Exception ex)
            {
                new wException(ex).ShowDialog();
            }
        }
        private void unfoldall_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The same walk as foldall_Click, clearing IsFolded on every section instead.
                TextEditor currentEditor = (DockManager.ActiveContent as DocumentContent).Content as TextEditor;
                TextSegmentCollection<ICSharpCode.AvalonEdit.Folding.FoldingSection> fs = currentEditor.fs;
                var current = fs.FindFirstSegmentWithStartAfter(0);
                while (current != null)
                {
                    current.IsFolded = false;
                    current = fs.GetNextSegment(current);
                }
            }
            catch (Exception ex)
            {
                new wException(ex).ShowDialog();
            }
        }
        private void fold1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                TextEditor currentEditor = (DockManager.ActiveContent as DocumentContent).Content as TextEditor;
                var fs = currentEditor.fs;
                var current = fs.FindFirstSegmentWithStartAfter(0);
                while (current != null)
                {
                    // Folds only sections whose title has one of the four top-level tags as a
                    // whole word, tested by LineConsist. unfold1_Click reverses the same
                    // selection.
                    if (LineConsist(current.Title.Split(' '), "<frame>") ||
                        LineConsist(current.Title.Split(' '), "<weapon_strength_list>") ||
                        LineConsist(current.Title.Split(' '), "<stage>") ||
                        LineConsist(current.Title.Split(' '), "<bmp_begin>"))
                    {
                        current.IsFolded = true;
                    }
                    current = fs.GetNextSegment(current);
                }
            }
            catch (Exception ex)
            {
                new wException(ex).ShowDialog();
            }
        }
        private void unfold1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                TextEditor currentEditor = (DockManager.ActiveContent as DocumentContent).Content as TextEditor;
                var fs = currentEditor.fs;
                var current = fs.FindFirstSegmentWithStartAfter(0);
                while (current != null)
                {
                    if (LineConsist(current.Title.Split(' '), "<frame>") ||
                        LineConsist(current.Title.Split(' '), "<weapon_strength_list>") ||
                        LineConsist(current.Title.Split(' '), "<stage>") ||
                        LineConsist(current.Title.Split(' '), "<bmp_begin>"))
                    {
                        current.IsFolded = false;
                    }
                    current = fs.GetNextSegment(current);
                }
            }
            catch (Exception ex)
            {
                new wException(ex).ShowDialog();
            }
        }
        private void fold2_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                TextEditor currentEditor = (DockManager.ActiveContent as DocumentContent).Content as TextEditor;
                var fs = currentEditor.fs;
                var current = fs.FindFirstSegmentWithStartAfter(0);
                while (current != null)
                {
                    // The same walk as fold1_Click, but for <phase> sections, which sit one level
                    // further in.
                    if (LineConsist(current.Title.Split(' '), "<phase>"))
                    {
                        current.IsFolded = true;
                    }
                    current = fs.GetNextSegment(current);
                }
            }
            catch (Exception ex)
            {
                new wException(ex).ShowDialog();
            }
        }
        private void unfold2_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                TextEditor currentEditor = (DockManager.ActiveContent as DocumentContent).Content as TextEditor;
                var fs = currentEditor.fs;
                var current = fs.FindFirstSegmentWithStartAfter(0);
                while (current != null)
                {
                    if (LineConsist(current.Title.Split(' '), "<phase>"))
                    {
                        current.IsFolded = false;
                    }
                    current = fs.GetNextSegment(current);
                }
            }
            catch (Exception ex)
            {
                new wException(ex).ShowDialog();
            }

        }

        private void test_Click_1(object sender, RoutedEventArgs e)
        {
        }
        private void bGotoframename_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Finds the first folding whose title contains the chosen frame name as a whole
                // word, scrolls to its line and selects it. No match leaves the view unchanged.
                TextEditor te= (DockManager.ActiveContent as DocumentContent).Content as TextEditor;
                // Перемещаемся по framename.
                var fs = te.fs;
                var current = fs.FindFirstSegmentWithStartAfter(0);
                while (current != null)
                {
                    if (LineConsist(current.Title.Split(' '), (string)cbGotoframename.SelectedItem))
                    {
                        var dline = te.Document.GetLineByOffset(current.StartOffset);
                        te.ScrollToLine(dline.LineNumber);
                        te.Select(te.Document.Lines[dline.LineNumber - 1].Offset, te.Document.Lines[dline.LineNumber - 1].Length);
                        break;
                    }
                    current = fs.GetNextSegment(current);
                }
            }
            catch (Exception ex)
            {
                new wException(ex).ShowDialog();
            }
        }
        private void DockManager_ActiveContentChanged(object sender, EventArgs e)
        {
            try
            {
                UpdateComboBoxs();
            }
            catch (Exception ex)
            {
                new wException(ex).ShowDialog();
            }
        }
        private void UpdateComboBoxs()
        {
            // Refills both goto combo boxes from the framenames and framenumbers that the active
            // editor's folding strategy gathered in its last UpdateFoldings. Returns early when
            // nothing, or content other than a document, is active.
            if (DockManager.ActiveContent == null)
            {
                return;
            }
            if (DockManager.ActiveContent as DocumentContent == null)
            {
                return;
            }
            if ((DockManager.ActiveContent as DocumentContent).Content == null)
            {
                return;
            }
            TextEditor te = (DockManager.ActiveContent as DocumentContent).Content as TextEditor;
            cbGotoframename.Items.Clear();
            Lf2FoldingStrategy foldClass = te.Tag as Lf2FoldingStrategy;
            for (int i = 0; i < foldClass.framenames.Count; i++)
            {
                cbGotoframename.Items.Add(foldClass.framenames[i]);
            }
            cbGotoframenumber.Items.Clear();
            for (int i = 0; i < foldClass.framenumbers.Count; i++)
            {
                cbGotoframenumber.Items.Add(foldClass.framenumbers[i]);
            }
        }
        private void bGotoframenumber_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                TextEditor te = (DockManager.ActiveContent as DocumentContent).Content as TextEditor;
                // Перемещаемся по номеру кадра.
                var fs = te.fs;
                var current = fs.FindFirstSegmentWithStartAfter(0);
                while (current != null)
                {
                    // Uses the combo box Text rather than SelectedItem, so a number typed by hand
                    // is searched as well.
                    if (LineConsist(current.Title.Split(' '), cbGotoframenumber.Text))
                    {
                        var dline = te.Document.GetLineByOffset(current.StartOffset);
                        te.ScrollToLine(dline.LineNumber);
                        te.Select(te.Document.Lines[dline.LineNumber - 1].Offset, te.Document.Lines[dline.LineNumber - 1].Length);
                        break;
                    }
                    current = fs.GetNextSegment(current);
                }
            }
            catch (Exception ex)
            {
                new wException(ex).ShowDialog();
            }
        }
        private void bFind_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Shows the find window without blocking, on tab 0; bFindNext_Click does the same
                // on tab 1. Both first set the shared editor and caret offset, as Ctrl+F does.
                AppGlobals.MainEditor = (DockManager.ActiveContent as DocumentContent).Content as TextEditor;
                AppGlobals.CurOffset = ((DockManager.ActiveContent as DocumentContent).Content as TextEditor).TextArea.Caret.Offset;
                wf.tcFindAndReplace.SelectedIndex = 0;
                wf.Show();
            }
            catch (Exception ex)
            {
                new wException(ex).ShowDialog();
            }
        }
        private void bFindNext_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                AppGlobals.MainEditor = (DockManager.ActiveContent as DocumentContent).Content as TextEditor;
                AppGlobals.CurOffset = ((DockManager.ActiveContent as DocumentContent).Content as TextEditor).TextArea.Caret.Offset;
                wf.tcFindAndReplace.SelectedIndex = 1;
                wf.Show();
            }
            catch (Exception ex)
            {
                new wException(ex).ShowDialog();
            }
        }

        private void wMainWindow_Activated(object sender, EventArgs e)
        {
        }

        private void wMainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Making the main window the owner keeps the find window above it.
            wf.Owner = this;
        }
    }
}
