// The functions that server-generated HTML calls, each doing the plainest thing:
// open the page it names, load a fragment into the page, or post the form it names.
// The master page sets Virtual (the site's root path) before including this file.

var Broswer = { StorageId: 0, FolderId: 0 };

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
	if (needPassword) { goDialog('Main/Global/Broswer/AjaxTreePassword.aspx?ResourceId=' + resourceId + '&ResourceType=' + resourceType); return; }
	Broswer.StorageId = storageId; Broswer.FolderId = folderId;
	var node = $id('node_' + resourceId + '_' + resourceType);
	if (node) {
		var childs = node.getElementsByTagName('ul')[0];
		if (childs) doLoad('Main/Global/Broswer/AjaxTreeNodes.aspx?StorageId=' + storageId + '&FolderId=' + folderId, childs);
	}
	doListItems(1);
}

function doListItems(pageId) {
	var list = $id('listItems');
	if (!list) return;
	var path = 'Main/Global/Broswer/AjaxListItems.aspx?StorageId=' + Broswer.StorageId + '&FolderId=' + Broswer.FolderId + '&PageId=' + pageId;
	doLoad(path, function (html) {
		if (pageId == 1) list.innerHTML = html;
		else { var more = list.querySelector('li.loading'); if (more) more.outerHTML = html; }
	});
}

function goItem(resourceId, resourceType, storageId) {
	if (resourceType == 1) goNode(resourceId, 0, resourceId, 1, false);
	else if (resourceType == 2) goNode(storageId, resourceId, resourceId, 2, false);
	else goDialog('Main/Global/Broswer/AjaxFilePreview.aspx?FileId=' + resourceId);
}

function goFolderCreate() { goDialog('Main/Global/Broswer/AjaxFolderCreate.aspx?StorageId=' + Broswer.StorageId + '&FolderId=' + Broswer.FolderId); }
function goFileUpload() { goDialog('Main/Global/Broswer/AjaxFileUpload.aspx?StorageId=' + Broswer.StorageId + '&FolderId=' + Broswer.FolderId); }

// Links written by Resource.ListItems and AjaxFilePreview.
function goResourceEdit(id, type) { goDialog(type == 2 ? 'Main/Global/Broswer/AjaxFolderEdit.aspx?FolderId=' + id : 'Main/Global/Broswer/AjaxFileEdit.aspx?FileId=' + id); }
function doResourcePopem(id, setChild, index) { goDialog('Main/Global/Broswer/AjaxFolderPopem.aspx?FolderId=' + id + '&SetChild=' + setChild + '&index=' + index); }
// No write method deletes a single folder (the delete task has no starter): show the folder.
function doResourceRemove(id) { goUrl('Default.aspx?ResourceId=' + id + '&ResourceType=2'); }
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
