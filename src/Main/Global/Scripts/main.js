// The functions that server-generated HTML calls, each doing the plainest thing:
// open the page it names, load a fragment into the page, or post the form it names.
// The master page sets Virtual (the site's root path) before including this file.

var Browser = { StorageId: 0, FolderId: 0 };

function $id(id) { return document.getElementById(id); }

function goUrl(path) { location.href = Virtual + path; }

// Loads a page fragment into an element (or calls back with its text).
function doLoad(path, target) {
	var xhr = new XMLHttpRequest();
	xhr.open('GET', Virtual + path, true);
	xhr.onreadystatechange = function () {
		if (xhr.readyState != 4) return;
		if (typeof target == 'function') target(xhr.responseText); else if (target) target.innerHTML = xhr.responseText;
	};
	xhr.send(null);
}

// Opens a form fragment in the dialog box of the page (or as its own page when there is none).
function goDialog(path) {
	var box = $id('dialog');
	if (box) { box.style.display = 'block'; doLoad(path, box); } else goUrl(path);
}

function goSignIn() { goUrl('Main/Member/SignIn.aspx'); }
function goJoinIn(joinIn) { goUrl(joinIn ? 'Main/Member/JoinIn.aspx' : 'Main/Member/Contact.aspx'); }
function goMyDocument(storageId, folderId, nodePath) { goUrl('Default.aspx?ResourceId=' + folderId + '&ResourceType=2'); }
function doMyDocument() { $id('fMyDocument').submit(); }

// Tree and list of the file browser.
function goNode(storageId, folderId, resourceId, resourceType, needPassword) {
	if (needPassword) { goDialog('Main/Global/Browser/AjaxTreePassword.aspx?ResourceId=' + resourceId + '&ResourceType=' + resourceType); return; }
	Browser.StorageId = storageId; Browser.FolderId = folderId;
	var node = $id('node_' + resourceId + '_' + resourceType);
	if (node) {
		var childs = node.getElementsByTagName('ul')[0];
		if (childs) doLoad('Main/Global/Browser/AjaxTreeNodes.aspx?StorageId=' + storageId + '&FolderId=' + folderId, childs);
	}
	doListItems(1);
}

function doListItems(pageId) {
	var list = $id('listItems');
	if (!list) return;
	var path = 'Main/Global/Browser/AjaxListItems.aspx?StorageId=' + Browser.StorageId + '&FolderId=' + Browser.FolderId + '&PageId=' + pageId + doSearch();
	doLoad(path, function (html) {
		if (pageId == 1) list.innerHTML = html;
		else { var more = list.querySelector('li.loading'); if (more) more.outerHTML = html; }
		var count = list.querySelector('li.count');
		if (count) { $id('listCount').innerHTML = count.innerHTML; count.parentNode.removeChild(count); }
		doMarkItems();
	});
}

// The search the page was opened with (Mode, Keyword, Tags, Type), kept for every page of the list.
function doSearch() {
	var search = location.search.match(/[?&](Mode|Keyword|Tags|Type)=[^&]*/g);
	return search ? search.join('').replace(/\?/g, '&') : '';
}

function goItem(resourceId, resourceType, storageId) {
	if (resourceType == 1) goNode(resourceId, 0, resourceId, 1, false);
	else if (resourceType == 2) goNode(storageId, resourceId, resourceId, 2, false);
	else goDialog('Main/Global/Browser/AjaxFilePreview.aspx?FileId=' + resourceId);
}

function goFolderCreate() { goDialog('Main/Global/Browser/AjaxFolderCreate.aspx?StorageId=' + Browser.StorageId + '&FolderId=' + Browser.FolderId); }
// Opens a file form (AjaxFileRename, AjaxFileAttribute, AjaxFileTags) for the chosen file.
function goFileForm(page) {
	var file = /(\d+)_3/.exec(doSelected());
	if (file) goDialog('Main/Global/Browser/' + page + '.aspx?FileId=' + file[1]); else alert('请选择一个文件');
}
function goFileUpload() { goDialog('Main/Global/Browser/AjaxFileUpload.aspx?StorageId=' + Browser.StorageId + '&FolderId=' + Browser.FolderId); }

// Links written by Resource.ListItems and AjaxFilePreview.
function goResourceEdit(id, type) { goDialog(type == 2 ? 'Main/Global/Browser/AjaxFolderEdit.aspx?FolderId=' + id : 'Main/Global/Browser/AjaxFileEdit.aspx?FileId=' + id); }
function doResourcePopem(id, setChild, index) { goDialog('Main/Global/Browser/AjaxFolderPopem.aspx?FolderId=' + id + '&SetChild=' + setChild + '&index=' + index); }
function doResourceRemove(id) { doTask('Delete', id + '_2'); }
function doResourcePreviewPath(storageId, folderId) { goUrl(folderId > 0 ? 'Default.aspx?ResourceId=' + folderId + '&ResourceType=2' : 'Default.aspx?ResourceId=' + storageId + '&ResourceType=1'); }
function doResourcePreviewResize() { }
function doResourcePreviewProgress() { }

// The list pager: a click on <li class="loading" dataOfPageId="n"> loads page n.
document.addEventListener('click', function (e) {
	var li = e.target;
	if (li && li.className == 'loading' && li.getAttribute('dataOfPageId')) doListItems(li.getAttribute('dataOfPageId'));
});

// Opens the node at the end of a node path ("1_1,5_2,7_2") in the browser.
function doNodePath(nodePath) {
	if (!nodePath) return;
	var nodes = nodePath.split(','), first = nodes[0].split('_'), last = nodes[nodes.length - 1].split('_');
	goNode(parseInt(first[0]), last[1] == '2' ? parseInt(last[0]) : 0, parseInt(last[0]), parseInt(last[1]), false);
}

// Browser toolbar: each folder or file in the list gets a box to choose it (value "id_type"); cut and copy fill the session clipboard,
// paste, move and delete start a background task (Thread.Paste/Move/Delete) whose status lines are read until "…完毕".
function doMarkItems() {
	var links = document.querySelectorAll('#listItems li.item span.title a');
	for (var i = 0; i < links.length; i++) {
		var m = /goItem\((\d+),([23])/.exec(links[i].getAttribute('href')), li = links[i].parentNode.parentNode;
		if (m && !li.querySelector('input[name=Resources]')) li.insertAdjacentHTML('afterbegin', '<input type="checkbox" name="Resources" value="' + m[1] + '_' + m[2] + '" />');
	}
}
document.addEventListener('DOMContentLoaded', doMarkItems);

function doSelected() {
	var ids = [], boxes = document.querySelectorAll('#listItems input[name=Resources]:checked');
	for (var i = 0; i < boxes.length; i++) ids.push(boxes[i].value);
	return ids.join(',');
}

function doCurrentNode() { return Browser.FolderId > 0 ? Browser.FolderId + '_2' : Browser.StorageId + '_1'; }

// Posts a command with the page's token; calls back with the reply {Result, Message}.
function doCommand(type, command, fields, done) {
	var xhr = new XMLHttpRequest(), body = 'VerityId=' + encodeURIComponent(document.getElementsByName('VerityId')[0].value) + '&Class=' + type + '&Command=' + command;
	for (var k in fields) body += '&' + k + '=' + encodeURIComponent(fields[k]);
	xhr.open('POST', Virtual + 'Command.ashx', true);
	xhr.setRequestHeader('Content-Type', 'application/x-www-form-urlencoded');
	xhr.setRequestHeader('X-Requested-With', 'XMLHttpRequest');
	xhr.onreadystatechange = function () { if (xhr.readyState == 4) done(new Function('return ' + xhr.responseText)()); };
	xhr.send(body);
}

function doClipboard(command) {
	doCommand('Resource.Resource', command, { Resources: doSelected(), Current: doCurrentNode() }, function (r) { $id('clipboard').innerHTML = r.Message; });
}

function doTask(command, resources) {
	var fields = { Resources: resources || doSelected(), TargetId: doCurrentNode() };
	if (command == 'Move') { var to = prompt('移动到文件夹（快捷编号）'); if (!to) return; fields.TargetId = to * 1 + '_2'; }
	if (command == 'Delete' && !confirm('确定删除所选资源？')) return;
	doCommand('Thread', command, fields, function (r) { if (r.Result == 0) doTaskStatus(); else alert(r.Message); });
}

// Quick access (Resource.Short): goes to the folder at the end of the reply ("…#node path"), or shows the refusal.
function doShort(form) {
	doCommand('Resource.Resource', 'Short', { ResourceType: 2, ResourceId: form.ResourceId.value }, function (r) { if (r.Result == 0) doNodePath(r.Message.split('#')[1]); else alert(r.Message); });
	return false;
}

function doRotate(command) { doCommand('Resource.Resource', command, { Resources: doSelected() }, function (r) { alert(r.Message); }); }

function doTaskStatus() {
	doCommand('Thread', 'Status', {}, function (r) {
		var box = $id('taskStatus') || $id('result');
		box.style.display = 'block';
		box.innerHTML = r.Message + '<a href="javascript:location.reload();">关 闭</a>';
		if (r.Result == 0 && r.Message.indexOf('完毕') < 0) setTimeout(doTaskStatus, 1000);
	});
}

// Pickers and completions open in a box under the form of their field; a click on a tag (dataOfTag) adds it to the field
// (a completion replaces what is typed), a click on a grade or user (dataOfOwner, dataOfOwnerId) puts its "id|type" in it.
var Picker = { field: null, typed: false };

function goPicker(path, fieldId, typed) {
	if (fieldId) { Picker.field = $id(fieldId); Picker.typed = !!typed; }
	if (!$id('picker')) Picker.field.form.insertAdjacentHTML('afterend', '<div id="picker"></div>');
	doLoad(path, $id('picker'));
}

function doComplete(field, path) {
	var typed = (field.name == 'Tags' ? field.value.split(',').pop() : field.value).trim();
	if (typed) goPicker(path + encodeURIComponent(typed), field.id, true);
}

document.addEventListener('click', function (e) {
	var item = e.target.closest && e.target.closest('[dataOfTag],[dataOfOwner],[dataOfOwnerId]');
	if (!item || !Picker.field || e.target.tagName == 'A') return;
	var tag = item.getAttribute('dataOfTag'), tags = Picker.field.value.split(',');
	if (tag == null) Picker.field.value = item.getAttribute('dataOfOwner') || item.getAttribute('dataOfOwnerId');
	else {
		if (Picker.typed) tags.pop();
		if (tags.indexOf(tag) < 0) tags.push(tag);
		Picker.field.value = tags.filter(function (t) { return t.trim(); }).join(',');
	}
	if (Picker.typed) $id('picker').innerHTML = '';
});

// A form does not post while a field marked class="required" is empty: it shows the field's title.
document.addEventListener('submit', function (e) {
	var fields = e.target.querySelectorAll('.required');
	for (var i = 0; i < fields.length; i++) {
		var f = fields[i], checks = f.type == 'radio' || f.type == 'checkbox';
		if (checks ? !e.target.querySelector('[name="' + f.name + '"]:checked') : !f.value.trim()) { alert(f.title); f.focus(); e.preventDefault(); return; }
	}
}, true);
