// The note and email editor frames load this: DOMPurify from its npm package (dompurify).
document.write('<script src="./node_modules/dompurify/dist/purify.min.js"><\/script>');
